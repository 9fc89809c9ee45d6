using System;
using System.Configuration;
using System.Security;
using System.Xml.Serialization;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.Config
{
    /// <summary>
    /// Exposes the siteConfiguration section as an editable object. The password is encrypted on
    /// write and decrypted on read, and Serialize turns the whole section back into standalone XML
    /// text that can be saved as a config file.
    /// </summary>
    public class SiteConfiguration : ConfigurationSection
    {
        private readonly EncryptionHelper encryptionHelper = new EncryptionHelper();

        public string Serialize()
        {
            // SerializeSection with no parent element and Full mode writes every property. The
            // result is trimmed and prefixed with an XML declaration to form a complete document.
            return @"<?xml version=""1.0""?>" + SerializeSection(null, "siteConfiguration", ConfigurationSaveMode.Full).Trim();
        }

        /// <summary>
        /// Sections loaded through ConfigurationManager are normally read-only. Returning false
        /// lets the setters below change values in memory.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }

        [ConfigurationProperty("username", IsRequired = true)]
        public virtual string UserName
        {
            get { return (string)base["username"]; }
            set { base["username"] = value; }
        }

        [ConfigurationProperty("password", IsRequired = true)]
        public virtual string Password
        {
            // Callers of Password always see the plaintext side. The value stored in the section
            // stays in encrypted form, as written by the setter.
            get { return encryptionHelper.TryDecrypt((string)base["password"]); }
            set { base["password"] = encryptionHelper.Encrypt(value); }
        }

        [ConfigurationProperty("licenseKey", IsRequired = false)]
        public virtual string LicenseKey
        {
            get { return (string)base["licenseKey"]; }
            set { base["licenseKey"] = value; }
        }

        [ConfigurationProperty("demoKey", IsRequired = false)]
        public virtual string DemoKey
        {
            // An empty or missing demoKey is normalised to null, so callers only need to test for
            // null.
            get { return string.IsNullOrEmpty(this["demoKey"] as string) ? null : this["demoKey"] as string; }
            set { base["demoKey"] = value; }
        }

        /// <summary>
        /// Returns the stored form of the password without passing it through the helper.
        /// </summary>
        public string EncryptedPassword
        {
            get { return (string)base["password"]; }
        }

        [ConfigurationProperty("enableExchangeAutoDiscoveryTracing", IsRequired = false)]
        public bool EnableExchangeAutoDiscoveryTracing
        {
            get { return (bool) base["enableExchangeAutoDiscoveryTracing"]; }
            set { base["enableExchangeAutoDiscoveryTracing"] = value; }
        }

        [ConfigurationProperty("exchangeVersion", IsRequired = false)]
        public string ExchangeVersion
        {
            get { return (string) base["exchangeVersion"]; }
            set { base["exchangeVersion"] = value; }
        }

        [ConfigurationProperty("ewsServerUrl", IsRequired = false)]
        public virtual string EwsServerUrl
        {
            get { return (string) base["ewsServerUrl"]; }
            set { base["ewsServerUrl"] = value; }
        }
    }
}
