/*
 * Reads and writes share settings kept as string entries in a web's property bag, reads one
 * farm-wide URL, and builds download links from them. LoadConfiguration fills a Configuration
 * through typed read helpers, and each helper falls back to a default when its key is missing,
 * blank or unparsable. SaveConfiguration writes the same keys back as strings, so a save followed
 * by a load returns the same values.
 */
using Quabeno.TalviNia.Data;
using Quabeno.Tools.SharePoint.Extensions;
using Microsoft.SharePoint;
using System;
using System.Linq;

namespace Quabeno.TalviNia.Services
{
    public class ConfigurationService
    {
        /// <summary>
        /// The farm property is read inside the callback passed to RunAsElevatedUnsafeUpdate. If
        /// that callback never sets url, or the value is blank or whitespace, an empty string is
        /// returned.
        /// </summary>
        public static string GetFilePointLibraryWebUrl(SPWeb web)
        {
            string url = string.Empty;

            web.RunAsElevatedUnsafeUpdate((elvSite, elvWeb) =>
            {
                var farm = elvSite.WebApplication.Farm;
                url = Convert.ToString(farm.Properties["lsfp_libraryweb"]);
            });

            if (!string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            return string.Empty;
        }

        /// <summary>
        /// Never throws: a failed read is logged, and the object comes back with the values read so
        /// far and defaults for the rest. Numeric limits default to null, meaning unset, and
        /// ExternalUrl defaults to the web's own forms path.
        /// </summary>
        public static Configuration LoadConfiguration(SPWeb web)
        {
            var config = new Configuration(web.Url);
            try
            {
                config.ExternalUrl = ReadTextProperty(web, "lsfp_externalurl", web.Url + "/_layouts/15/Quabeno.TalviNia/Forms");
                config.MaxDownloadCount = ReadIntProperty(web, "lsfp_maxdownloadcount", null);
                config.DirectDownload = ReadBoolProperty(web, "lsfp_directdownload", false);
                config.MaxDaysUntilExpiry = ReadIntProperty(web, "lsfp_maxdaysuntilexpiry", null);
                config.MaxQuota = ReadIntProperty(web, "lsfp_maxquota", null);
                config.DeleteAfterExpired = ReadIntProperty(web, "lsfp_deleteAfterExpiryDateWasReached", null);
            }
            catch (Exception exc)
            {
                LoggingService.Instance.LogUnexpected("Error loading configuration: " + exc.ToString());
            }
            return config;
        }

        /// <summary>
        /// A null web is ignored. Convert.ToString turns null limits into empty strings, which
        /// ReadIntProperty later treats as unset. DirectDownload is written as True or False, which
        /// bool.TryParse reads back.
        /// </summary>
        public static void SaveConfiguration(SPWeb web, Configuration config)
        {
            if (web == null) return;

            web.AllProperties["lsfp_externalurl"] = config.ExternalUrl;
            web.AllProperties["lsfp_maxdownloadcount"] = Convert.ToString(config.MaxDownloadCount);
            web.AllProperties["lsfp_directdownload"] = Convert.ToString(config.DirectDownload);
            web.AllProperties["lsfp_maxdaysuntilexpiry"] = Convert.ToString(config.MaxDaysUntilExpiry);
            web.AllProperties["lsfp_maxquota"] = Convert.ToString(config.MaxQuota);
            web.AllProperties["lsfp_deleteAfterExpiryDateWasReached"] = Convert.ToString(config.DeleteAfterExpired);
            web.Update();
        }

        /// <summary>
        /// Returns the default when the key is absent or its value is empty. For example, "12"
        /// gives 12, while "abc" is logged and also gives the default.
        /// </summary>
        private static int? ReadIntProperty(SPWeb filePointWeb, string propertyKey, int? defaultValue)
        {
            int? value = defaultValue;
            if (filePointWeb.AllProperties.ContainsKey(propertyKey))
            {
                string raw = (filePointWeb.AllProperties[propertyKey] ?? string.Empty).ToString();
                if (!string.IsNullOrEmpty(raw))
                {
                    int parsed;
                    if (int.TryParse(raw, out parsed))
                    {
                        value = parsed;
                    }
                    else
                    {
                        LoggingService.Instance.LogHigh(string.Format("Failed to parse int property '{0}' from string '{1}'", propertyKey, raw.ToString()));
                    }
                }
            }
            return value;
        }

        private static bool ReadBoolProperty(SPWeb filePointWeb, string propertyKey, bool defaultValue)
        {
            bool value = defaultValue;
            if (filePointWeb.AllProperties.ContainsKey(propertyKey))
            {
                string raw = (filePointWeb.AllProperties[propertyKey] ?? string.Empty).ToString();
                if (!string.IsNullOrEmpty(raw) && !bool.TryParse(raw, out value))
                {
                    LoggingService.Instance.LogHigh(string.Format("Failed to parse bool property '{0}' from string '{1}'", propertyKey, raw.ToString()));
                }
            }
            return value;
        }

        /// <summary>
        /// Unlike the other readers, a whitespace-only value also counts as unset and yields the
        /// default.
        /// </summary>
        private static string ReadTextProperty(SPWeb filePointWeb, string propertyKey, string defaultValue)
        {
            if (filePointWeb.AllProperties.ContainsKey(propertyKey))
            {
                var value = Convert.ToString(filePointWeb.AllProperties[propertyKey] ?? string.Empty);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// WebUrl is fixed at construction. LoadConfiguration fills the other properties, and callers
    /// may change them before SaveConfiguration.
    /// </summary>
    public class Configuration
    {
        public Configuration(string webUrl)
        {
            this.WebUrl = webUrl;
        }

        public string WebUrl
        {
            get;
            private set;
        }

        public string ExternalUrl
        {
            get;
            set;
        }

        public int? MaxDownloadCount
        {
            get;
            set;
        }

        public int? MaxQuota
        {
            get;
            set;
        }

        public bool DirectDownload
        {
            get;
            set;
        }

        public int? MaxDaysUntilExpiry
        {
            get;
            set;
        }

        public int? DeleteAfterExpired
        {
            get;
            set;
        }
        /// <summary>
        /// Counts from midnight today in local time. With MaxDaysUntilExpiry 7, the result is
        /// midnight seven days ahead; with no limit set, it is null.
        /// </summary>
        public DateTime? GetMaxExpiryDate(ShareEntity entity)
        {
            if (this.MaxDaysUntilExpiry.HasValue)
            {
                return DateTime.Now.Date.AddDays(this.MaxDaysUntilExpiry.Value);
            }

            return null;
        }

        /// <summary>
        /// A configured ExternalUrl has its trailing slashes trimmed, so one slash precedes
        /// FileShare.aspx. Otherwise the link uses the farm-wide library web URL, which is empty
        /// when unset and gives a relative path.
        /// </summary>
        public string GenerateDownloadLink(SPWeb web, Guid guid)
        {
            var url = @"/FileShare.aspx?hash=" + guid.ToString();
            if (!string.IsNullOrWhiteSpace(this.ExternalUrl))
            {
                return this.ExternalUrl.TrimEnd('/') + url;
            }
            return ConfigurationService.GetFilePointLibraryWebUrl(web) + "/_layouts/15/Quabeno.TalviNia/Forms" + url;

        }
    }
}
