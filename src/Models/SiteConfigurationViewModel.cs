/*
 * Form model for the admin configuration page. DisplayName attributes label the inputs for
 * credentials, license key, demo use and EWS server settings. CurrentServiceUser,
 * CurrentLicenseKey and CurrentVersion carry no labels and sit beside the editable fields.
 */
using System.ComponentModel;

namespace ExchangeCloudConnector.Models
{
    public class SiteConfigurationViewModel
    {
        [DisplayName("Username")]
        public string Username { get; set; }

        [DisplayName("Password")]
        public string Password { get; set; }

        [DisplayName("License Key")]
        public string LicenseKey { get; set; }

        public string CurrentServiceUser { get; set; }

        public string CurrentLicenseKey { get; set; }

        public string CurrentVersion { get; set; }

        [DisplayName("Use Demo (90 days)")]
        public bool UseDemo { get; set; }

        [DisplayName("EWS Server URL")]
        public string EwsServerUrl { get; set; }

        [DisplayName("Find server URL based on email address")]
        public bool EnableAutodiscovery { get; set; }
    }
}
