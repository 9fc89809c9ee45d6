/*
 * Resolves a user or resource name to its mailbox, contact and phone numbers through Exchange,
 * searching contacts before the directory and taking the first hit. Results are memoized in a
 * process-wide dictionary keyed by the exact name string, so repeat lookups skip the server until
 * ClearCache empties it.
 */
using System.Collections.Generic;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    public class ExchangeNameResolver
    {
        private readonly IExchangeService exchangeService;
        /// <summary>
        /// Shared by all instances for the process lifetime until ClearCache, under a lock on itself;
        /// failed lookups are not stored because the exception leaves before the assignment.
        /// </summary>
        private static Dictionary<string, ExchangeUser> cache = new Dictionary<string, ExchangeUser>();

     
        public static void ClearCache()
        {
            lock (cache)
            {
                cache.Clear();
            }

        }

        private static ExchangeUser Memoize(string name, System.Func<string, ExchangeUser> func)
     
        {
            // The lock is held while func runs, so concurrent resolutions of different names wait
            // on each other's server calls.
            lock (cache)
            {
                // Keys use the default ordinal string comparison, so names that differ only in
                // case are resolved and stored separately.
                if (!cache.ContainsKey(name))
                {
                    cache[name] = func(name);
                }
                return cache[name];
            }

        }

        public ExchangeNameResolver(IExchangeService exchangeService)
        {
            this.exchangeService = exchangeService;
        }

        public virtual ExchangeUser ResolveName(string name)
        {
            return Memoize(name, (x) =>
                {
                NameResolutionCollection searchResults = exchangeService.ResolveName(x, ResolveNameSearchLocation.ContactsThenDirectory, true);

                if (searchResults != null && searchResults.Count > 0)
                {
                    return new ExchangeUser
                    {
                        Mailbox = searchResults[0].Mailbox,
                        Contact = searchResults[0].Contact,
                        PhoneNumbers = searchResults[0].Contact.PhoneNumbers
                    };
                }
                // Reached when the search returns nothing; the message repeats the requested name.
                throw new ExchangeUserNotFoundException("The following resource or user could not be found: " + name);
            });
        }
    }
}
