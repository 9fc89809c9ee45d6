/*
 * Makes sure the Exchange service has an endpoint before calendar calls. It uses the configured
 * EWS URL when one is set and otherwise runs autodiscovery, then records success in shared
 * application state so later calls skip both steps.
 */
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Exceptions;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    public class ExchangeAuthenticator
    {
        private readonly IExchangeService exchangeService;
        private readonly ApplicationState applicationState;
        private readonly SiteConfiguration siteConfiguration;

        public ExchangeAuthenticator(IExchangeService exchangeService, ApplicationState applicationState, SiteConfiguration siteConfiguration)
        {
            this.exchangeService = exchangeService;
            this.applicationState = applicationState;
            this.siteConfiguration = siteConfiguration;
        }

        public virtual void EnsureAuthenticated()
        {
            // The flag is set only after success, so a failed discovery leaves it false and the
            // next call tries again.
            if (!applicationState.AutoDiscoverCompleted)
            {
                if (!string.IsNullOrEmpty(siteConfiguration.EwsServerUrl))
                {
                    exchangeService.SetEwsServerUrl(siteConfiguration.EwsServerUrl);
                }
                else
                {
                    try
                    {
                        exchangeService.AutoDiscoverUrl();
                    }
                    catch (AutodiscoverLocalException ex)
                    {
                        // Only local autodiscover failures are translated; other exceptions pass
                        // through unchanged.
                        throw new CalendarAccessException("Auto Discovery Failed. (" + ex.Message + ") This is likely caused by an invalid username or password", ex);
                    }
                }
                applicationState.AutoDiscoverCompleted = true;
            }
        }
    }
}
