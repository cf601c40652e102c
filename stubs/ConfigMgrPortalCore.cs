// Stand-in for ConfigMgrPortal.Core, the portal's own core library, which is not in this
// repository and which no registry serves. It holds only the members the installer calls.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace ConfigMgrPortal.Core
{
    /// <summary>
    /// The text of the loaded settings file. Cleared, the next read of a setting loads the file again.
    /// </summary>
    public static class GlobalSettings
    {
        public static string SettingsXml { get; set; }
    }

    /// <summary>
    /// The portal's Configuration.xml: one element per setting, named like the property, under the root.
    /// </summary>
    public static class Settings
    {
        private static string _configPath;

        public static void SetConfigPath(string path)
        {
            _configPath = path;
        }

        public static string ConfigMgr_DBName => Read(nameof(ConfigMgr_DBName));
        public static string ConfigMgr_DBServer => Read(nameof(ConfigMgr_DBServer));
        public static string ConfigMgr_Server => Read(nameof(ConfigMgr_Server));
        public static string ConfigMgr_DBUser => Read(nameof(ConfigMgr_DBUser));
        public static string ConfigMgr_DBPassword => Read(nameof(ConfigMgr_DBPassword));
        public static string ConfigMgr_DBAuthenticationMode => Read(nameof(ConfigMgr_DBAuthenticationMode));
        public static string Portal_DBName => Read(nameof(Portal_DBName));
        public static string Portal_DBServer => Read(nameof(Portal_DBServer));
        public static string Portal_DBUser => Read(nameof(Portal_DBUser));
        public static string Portal_DBPassword => Read(nameof(Portal_DBPassword));
        public static string Portal_DBAuthenticationMode => Read(nameof(Portal_DBAuthenticationMode));
        public static string MDT_DBName => Read(nameof(MDT_DBName));
        public static string MDT_DBServer => Read(nameof(MDT_DBServer));
        public static string MDT_DBUser => Read(nameof(MDT_DBUser));
        public static string MDT_DBPassword => Read(nameof(MDT_DBPassword));
        public static string MDT_DBAuthenticationMode => Read(nameof(MDT_DBAuthenticationMode));
        public static string Reporting_DBName => Read(nameof(Reporting_DBName));
        public static string Reporting_DBServer => Read(nameof(Reporting_DBServer));
        public static string Reporting_DBUser => Read(nameof(Reporting_DBUser));
        public static string Reporting_DBPassword => Read(nameof(Reporting_DBPassword));
        public static string Reporting_DBAuthenticationMode => Read(nameof(Reporting_DBAuthenticationMode));
        public static string LicenseKey => Read(nameof(LicenseKey));

        /// <summary>
        /// A setting that the file lacks reads as an empty string.
        /// </summary>
        private static string Read(string name)
        {
            if (string.IsNullOrEmpty(GlobalSettings.SettingsXml))
            {
                GlobalSettings.SettingsXml = File.ReadAllText(_configPath);
            }

            return XDocument.Parse(GlobalSettings.SettingsXml).Root.Elements(name).FirstOrDefault()?.Value ?? string.Empty;
        }
    }

    /// <summary>
    /// Windows data protection (machine scope) with the key as additional entropy, as base64 text.
    /// </summary>
    public static class DPAPICrypt
    {
        public static string Encrypt(string text, string key)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(key), DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string text, string key)
        {
            var data = ProtectedData.Unprotect(Convert.FromBase64String(text), Encoding.UTF8.GetBytes(key), DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(data);
        }
    }
}

namespace ConfigMgrPortal.Core.License
{
    /// <summary>
    /// The licence check. This stand-in has no licence authority behind it, so it accepts no key.
    /// </summary>
    public static class Validation
    {
        public static bool Validate(string key)
        {
            return false;
        }

        public static DateTime ExpirationDate(string key)
        {
            return DateTime.MinValue;
        }
    }
}
