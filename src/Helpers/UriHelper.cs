/*
 * Swaps the Base64 characters +, = and / for _, - and . and back. Each method reverses the other,
 * and null passes through unchanged.
 */
namespace ExchangeCloudConnector.Helpers
{
    public static class UriHelper
    {
        public static string EncodeBase64String(this string base64String)
        {
            return base64String != null ? base64String.Replace("+", "_").Replace("=", "-").Replace("/", ".") : null;
        }

        public static string DecodeBase64String(this string base64String)
        {
            return base64String != null ? base64String.Replace("_", "+").Replace("-", "=").Replace(".", "/") : null;
        }
    }
}
