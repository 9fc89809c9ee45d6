/*
 * Serves the admin pages for building a site configuration file, checking a license key, and
 * testing an Exchange connection. The GET action renders a view model built from the injected
 * configuration. The POST action maps the submitted fields onto that configuration and returns the
 * serialized XML as a downloaded file. The two helper actions return JSON and allow GET, so they
 * can be called directly from a page.
 */
using System.Text;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using System.Web.Mvc;

namespace ExchangeCloudConnector.Controllers
{
    public class AdminController : Controller
    {
        private readonly SiteConfiguration siteConfiguration;
        private readonly SiteConfigurationViewModelFactory siteConfigurationViewModelFactory;
        private readonly LicenseKeyValidator licenseKeyValidator;
        private readonly ExchangeConnectionTester exchangeConnectionTester;

        public AdminController(
            SiteConfiguration siteConfiguration, 
            SiteConfigurationViewModelFactory siteConfigurationViewModelFactory, 
            LicenseKeyValidator licenseKeyValidator, 
            ExchangeConnectionTester exchangeConnectionTester)
        {
            this.siteConfiguration = siteConfiguration;
            this.siteConfigurationViewModelFactory = siteConfigurationViewModelFactory;
            this.licenseKeyValidator = licenseKeyValidator;
            this.exchangeConnectionTester = exchangeConnectionTester;
        }

        public ActionResult Configuration()
        {
            // The form is pre-filled from the configuration currently loaded by the site.
            return View(siteConfigurationViewModelFactory.Build(siteConfiguration));
        }

        [HttpPost]
        public ActionResult Configuration(SiteConfigurationViewModel siteConfigurationViewModel)
        {
            // The submitted fields are combined with the injected configuration, and the result is
            // serialized for download as a UTF-8 file named Site.config.
            var configurationInXml = siteConfigurationViewModelFactory.MapFieldsToConfiguration(siteConfigurationViewModel, siteConfiguration);            
            return File(Encoding.UTF8.GetBytes(configurationInXml.Serialize()), "text/xml", "Site.config");
        }

        public JsonResult ValidateLicenseKey(string licenseKey)
        {
            var validation = "Not Valid";
            // A null or empty key is reported as "Not Valid" without calling the validator.
            if (!string.IsNullOrEmpty(licenseKey))
            {
                if (licenseKeyValidator.ValidateLicenseKey(licenseKey))
                {
                    validation = "Valid";
                }
            }
            // MVC refuses JSON responses to GET requests unless AllowGet is set.
            return new JsonResult
                       {
                           JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                           Data = new {Result = validation}
                       };
        }

        /// <summary>
        /// Order matters: the tester is configured first, autodiscovery is tested only when
        /// requested, and a failure there returns before the simple request is tried. The outcomes
        /// are an autodiscovery failure, success with no message, or a failed data request.
        /// </summary>
        public ActionResult TestConnection(Config.ConnectionInfo connectionInfo)
        {
            exchangeConnectionTester.Configure(connectionInfo);
            if (connectionInfo.EnableAutoDiscovery)
            {
                var didAutodiscoveryWork = exchangeConnectionTester.TestAutodiscovery();
                if (!didAutodiscoveryWork)
                    return Json(
                        new
                            {
                                Result = false,
                                Message = "Autodiscovery failed."
                            },
                        JsonRequestBehavior.AllowGet);
            }

            var didSimpleCallWork = exchangeConnectionTester.TestSimpleRequest();
            if (didSimpleCallWork)
            {
                return Json(
                    new
                        {
                            Result = didSimpleCallWork
                        },
                    JsonRequestBehavior.AllowGet);
            }
            return Json(
                new
                    {
                        Result = false,
                        Message = "Request for data failed."
                    },
                JsonRequestBehavior.AllowGet);
        }
    }
}
