/*
 * Decides whether the site may run. A configured license key is checked by a native validator DLL
 * matched to the process bitness. Failing that, an encrypted demo key holding a start date grants
 * a 90-day trial. GenerateDemoKey produces such a key from today's date in the same MMddyyyy
 * format that GetDemoStartDate parses back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using ExchangeCloudConnector.Config;

namespace ExchangeCloudConnector.Helpers
{
    public class LicenseKeyValidator
    {
        public const int DEMO_PERIOD = 90; // days
        private readonly SiteConfiguration siteConfiguration;
        private readonly EncryptionHelper encryptionHelper;

        [DllImport("KeyValidator_64bit.dll", EntryPoint = "IsValidLicenseKey")]
        private static extern bool IsValidLicenseKey_64bit(byte[] lpBuffer);

        [DllImport("KeyValidator_32bit.dll", EntryPoint = "IsValidLicenseKey")]
        private static extern bool IsValidLicenseKey_32bit(byte[] lpBuffer);

        private static bool IsValidLicenseKey(byte[] lpBuffer)
        {
            // The native library must match the process bitness, so the import is chosen at run
            // time.
            if (Environment.Is64BitProcess)
            {
                return IsValidLicenseKey_64bit(lpBuffer);
            }
            return IsValidLicenseKey_32bit(lpBuffer);
        }

        private static bool ValidateKey(string proposedKey)
        {
            // Null, empty or whitespace-only keys are rejected without calling native code.
            if (!String.IsNullOrEmpty(proposedKey) && proposedKey.Trim().Length > 0)
            {
                // The key bytes go into a fixed 25-byte buffer with unused bytes left zero; a
                // MemoryStream over a supplied array cannot grow, so writing more than 25 bytes
                // throws NotSupportedException.
                var buffer = new byte[25];
                var ms = new MemoryStream(buffer);
                byte[] cbhBuffer = Encoding.UTF8.GetBytes(proposedKey);
                ms.Write(cbhBuffer, 0, proposedKey.Length);

                return IsValidLicenseKey(buffer);
            }
            return false;
        }

        public LicenseKeyValidator(SiteConfiguration siteConfiguration, EncryptionHelper encryptionHelper)
        {
            this.siteConfiguration = siteConfiguration;
            this.encryptionHelper = encryptionHelper;
        }

        public virtual bool ValidateLicenseKey(string licenseKey)
        {
            return ValidateKey(licenseKey);
        }

        public virtual LicenseKeyValidation ValidateLicenseConfiguration()
        {
            // A valid license key takes precedence over any demo key.
            if (ValidateKey(siteConfiguration.LicenseKey))
            {
                return LicenseKeyValidation.Valid;
            }
            DateTime? demoStartDate = GetDemoStartDate();

            if (demoStartDate != null)
            {
                // The cutoff is 90 days before now: a demo that started 89 days ago is still
                // valid, and one that started 91 days ago has expired.
                var endOfDemoPeriod = DateTime.Now.AddDays(-DEMO_PERIOD);
                if (endOfDemoPeriod <= demoStartDate)
                {
                    return LicenseKeyValidation.ValidDemo;
                }
                return LicenseKeyValidation.DemoExpired;
            }
            // Reached when there is no demo key or it could not be decrypted or parsed.
            return LicenseKeyValidation.Invalid;
        }

        public virtual DateTime? GetDemoStartDate()
        {
            string encDemoKey = siteConfiguration.DemoKey;

            DateTime? demoStartDate;
            if (!string.IsNullOrEmpty(encDemoKey))
            {
                try
                {
                    string plainDemoKey = encryptionHelper.TryDecrypt(encDemoKey);
                    var date = DateTime.ParseExact(plainDemoKey, "MMddyyyy", CultureInfo.InvariantCulture);
                    demoStartDate = date;
                }
                catch (Exception)
                {
                    // Any decryption or parse failure counts as having no demo key.
                    demoStartDate = null;
                }
            }
            else
            {
                return default(DateTime?);
            }
            return demoStartDate;
        }

        public virtual string GenerateDemoKey()
        {
            // Uses the MMddyyyy format that GetDemoStartDate expects, so the key round-trips.
            string encDemoKey = encryptionHelper.Encrypt(DateTime.Today.ToString("MMddyyyy"));
            return encDemoKey;
        }
    }

}
