/*
 * Maps stored site settings to and from the settings-page view model. Build turns the license
 * validator's verdict into a status line such as "Licensed -- key", "Demo -- N days remaining",
 * "Demo -- Expired" or "Unlicensed". MapFieldsToConfiguration merges submitted fields over the
 * stored ones. It also decides the demo key: cleared, kept or newly generated. Both paths ask the
 * validator again each time instead of caching its answer.
 */
using System;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;

namespace ExchangeCloudConnector.Factories
{
    public class SiteConfigurationViewModelFactory
    {
        private readonly LicenseKeyValidator licenseKeyValidator;

        public SiteConfigurationViewModelFactory(LicenseKeyValidator licenseKeyValidator)
        {
            this.licenseKeyValidator = licenseKeyValidator;
        }

        public virtual SiteConfigurationViewModel Build(SiteConfiguration siteConfiguration)
        {
            string currentLicenseKey = null;
            var demoStartDate = licenseKeyValidator.GetDemoStartDate();
            var licenseValidationResult = licenseKeyValidator.ValidateLicenseConfiguration();
            if (licenseValidationResult == LicenseKeyValidation.Valid)
            {
                currentLicenseKey = string.Format("Licensed -- {0}", siteConfiguration.LicenseKey);
            }
            else if (licenseValidationResult == LicenseKeyValidation.ValidDemo)
            {
                // This branch assumes the demo start date is set. It shows 90 days minus the days
                // since the demo started. For example, a demo started 30 days before today shows
                // 60 days remaining.
                int daysRemaining = (TimeSpan.FromDays(90)
                                             .Subtract(DateTime.Today.Subtract(demoStartDate.Value))).Days;
                currentLicenseKey = string.Format("Demo -- {0} days remaining", daysRemaining);
            }
            else if (licenseValidationResult == LicenseKeyValidation.DemoExpired)
            {
                currentLicenseKey = "Demo -- Expired";
            }
            else
            {
                currentLicenseKey = "Unlicensed";
            }
            return new SiteConfigurationViewModel
                       {
                           CurrentLicenseKey = currentLicenseKey,
                           CurrentServiceUser = siteConfiguration.UserName,
                           CurrentVersion = AboutResult.VERSION,
                           Username = siteConfiguration.UserName,
                           LicenseKey = siteConfiguration.LicenseKey,
                           UseDemo = HasDemoKey(),
                           EnableAutodiscovery = string.IsNullOrEmpty(siteConfiguration.EwsServerUrl),
                           EwsServerUrl = siteConfiguration.EwsServerUrl
                       };
        }

        /// <summary>
        /// A blank field on the page keeps the stored value, so the password can be left empty
        /// without being wiped. A non-empty field replaces it.
        /// </summary>
        public virtual SiteConfiguration MapFieldsToConfiguration(SiteConfigurationViewModel siteConfigurationViewModel, SiteConfiguration siteConfiguration)
        {
            return new SiteConfiguration
                                       {
                                           UserName = PreferNonEmpty(siteConfigurationViewModel.Username, siteConfiguration.UserName),
                                           Password = PreferNonEmpty(siteConfigurationViewModel.Password, siteConfiguration.Password),
                                           LicenseKey = PreferNonEmpty(siteConfigurationViewModel.LicenseKey, siteConfiguration.LicenseKey),
                                           DemoKey = GenerateDemoKey(siteConfigurationViewModel, siteConfiguration),
                                           EwsServerUrl = PreferNonEmpty(siteConfigurationViewModel.EwsServerUrl, siteConfiguration.EwsServerUrl)
                                       };
        }

        /// <summary>
        /// A submitted license key that validates clears the demo key (null). Otherwise, an
        /// existing demo keeps its stored key whether it is still running or has expired, so
        /// re-ticking the demo box cannot restart the 90 days. A new demo key is only generated
        /// when no demo exists and UseDemo is checked.
        /// </summary>
        private string GenerateDemoKey(SiteConfigurationViewModel siteConfigurationViewModel, SiteConfiguration siteConfiguration)
        {
            var licenseConfigurationValidation = licenseKeyValidator.ValidateLicenseConfiguration();

            if (licenseKeyValidator.ValidateLicenseKey(siteConfigurationViewModel.LicenseKey))
            {
                return null;
            }
            switch (licenseConfigurationValidation)
            {
                case LicenseKeyValidation.ValidDemo:
                    return siteConfiguration.DemoKey;
                case LicenseKeyValidation.DemoExpired:
                    return siteConfiguration.DemoKey;
                default:
                    if (siteConfigurationViewModel.UseDemo)
                    {
                        return licenseKeyValidator.GenerateDemoKey();
                    }
                    else
                    {
                        return siteConfiguration.DemoKey;
                    }
            }
        }

        /// <summary>
        /// True when the stored configuration is a demo, running or expired. It drives the demo
        /// checkbox on the page.
        /// </summary>
        private bool HasDemoKey()
        {
            var licenseConfigurationValidation = licenseKeyValidator.ValidateLicenseConfiguration();
            return licenseConfigurationValidation == LicenseKeyValidation.ValidDemo || licenseConfigurationValidation == LicenseKeyValidation.DemoExpired;
        }

        private string PreferNonEmpty(string preferred, string fallback)
        {
            if (string.IsNullOrEmpty(preferred))
                return fallback;
            return preferred;
        }
    }
}
