/*
 * Action filter that makes sure the Exchange connection is established before the decorated action
 * runs.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.Exceptions;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    /// <summary>
    /// Makes sure that we've built an Exchange connection and pinged it at least once.
    /// </summary>
    public class ExchangeAccessAttribute : ActionFilterAttribute
    {
        private readonly ExchangeAuthenticator exchangeAuthenticator;
        
        /// <summary>
        /// Used when applied as an attribute. It resolves the authenticator from the StructureMap
        /// container.
        /// </summary>
        public ExchangeAccessAttribute()
        {
            exchangeAuthenticator = ObjectFactory.GetInstance<ExchangeAuthenticator>();
        }

        public ExchangeAccessAttribute(ExchangeAuthenticator exchangeAuthenticator) 
        {
            this.exchangeAuthenticator = exchangeAuthenticator;
        }

        public  override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Runs before base handling, so an authentication failure stops the action from
            // executing.
            exchangeAuthenticator.EnsureAuthenticated();
            base.OnActionExecuting(filterContext);
        }
    }
}
