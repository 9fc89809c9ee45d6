/*
 * Tests candidate Exchange settings before they are saved. Configure must be called first. It
 * builds the service with the given credentials, plus a fixed URL when autodiscovery is off. The
 * two tests report failure as false rather than throwing.
 */
using System;
using Microsoft.Exchange.WebServices.Autodiscover;
using ExchangeCloudConnector.Config;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    public class ExchangeConnectionTester
    {
        private ExchangeService exchangeService;
        private ConnectionInfo connectionInfo;

        public virtual void Configure(ConnectionInfo connectionInfo)
        {
            this.connectionInfo = connectionInfo;
            // Configure replaces both fields, so each call discards the previous service.
            exchangeService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);

            exchangeService.Credentials = new WebCredentials(connectionInfo.Username, connectionInfo.Password);
            if (!connectionInfo.EnableAutoDiscovery)
            {
                exchangeService.Url = new Uri(connectionInfo.EwsServerUrl);
            }
        }

        /// <summary>
        /// The username doubles as the email address for autodiscovery. Success means no exception
        /// was thrown and a service URL was set.
        /// </summary>
        public virtual bool TestAutodiscovery()
        {
            try
            {
                exchangeService.AutodiscoverUrl(connectionInfo.Username, IsHttpsRedirection);
            }
            catch (Exception)
            {
                return false;
            }
            return !string.IsNullOrEmpty(exchangeService.Url.AbsoluteUri);
        }

        /// <summary>
        /// Autodiscovery follows a redirection only when it points to an absolute https URL.
        /// Anything else, including a string that is not a URL, is refused.
        /// </summary>
        private static bool IsHttpsRedirection(string redirectionUrl)
        {
            Uri redirectionUri;
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri)
                   && redirectionUri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// A cheap round trip: it lists up to ten folder ids under Calendar. Any exception, such as
        /// bad credentials or an unreachable server, gives false.
        /// </summary>
        public virtual bool TestSimpleRequest()
        {
            try
            {
                var folderView = new FolderView(10) { PropertySet = PropertySet.IdOnly };
                var results = exchangeService.FindFolders(WellKnownFolderName.Calendar, folderView);
                Console.Error.Write(string.Format("Found {0} folders", results.TotalCount));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
