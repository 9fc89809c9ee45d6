using System.Web.Mvc;

namespace ExchangeCloudConnector.Helpers
{
    /// <summary>
    /// Extension methods for IValueProvider.
    /// </summary>
    public static class ValueProviderExtensions
    {
        /// <summary>
        /// Returns the attempted value or null.
        /// </summary>
        /// <param name="collection">A value provider collection instance.</param>
        /// <param name="key">Lookup key.</param>
        /// <returns>Value from the specified key.</returns>
        public static string SafelyGetValue(this IValueProvider collection, string key)
        {
            // GetValue returns null for a missing key. Reading AttemptedValue on it directly would
            // throw.
            var value = collection.GetValue(key);
            return value == null ? null : value.AttemptedValue;
        }
    }
}
