/*
 * Resolves resource keys to localized text through SharePoint's resource lookup. Subclasses supply
 * the resource file name and an optional logging service. The three GetLocalizedString overloads
 * all lead to the int-LCID one, which normalizes the key, looks it up, and logs when no text is
 * found or the lookup throws. In both of those cases the caller gets the normalized key back
 * instead of an exception.
 */
using System.Globalization;
using Quabeno.Tools.SharePoint.Services.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.Tools.SharePoint.Services.Localization
{
    public abstract class LocalizationServiceBase
    {
        /// <summary>
        /// Uses the current thread's UI culture as the language.
        /// </summary>
        public string GetLocalizedString(string resourceKey) => GetLocalizedString(resourceKey, CultureInfo.CurrentUICulture.LCID);

        public string GetLocalizedString(string resourceKey, uint lcid) => GetLocalizedString(resourceKey, (int)lcid);

        public string GetLocalizedString(string resourceKey, int lcid)
        {
            // Puts the key into the "$Resources:name;" form: "Title" becomes "$Resources:Title;",
            // and "$Resources:Title;" passes unchanged. A null resourceKey throws here, outside
            // the try.
            string fullResourceKey = (resourceKey.StartsWith("$Resources:") ? resourceKey : "$Resources:" + resourceKey);
            fullResourceKey = (fullResourceKey.EndsWith(";") ? fullResourceKey : fullResourceKey + ";");

            try
            {
                string localizedString =  SPUtility.GetLocalizedString(fullResourceKey, ResourceFile, (uint)lcid);

                // A result equal to the normalized key is treated as no translation found. It is
                // logged as Monitorable only when a logging service is supplied.
                if (string.Equals(fullResourceKey, localizedString) && LoggingServiceInstance != null) LoggingServiceInstance.LogMonitorable("No localization found in " + ResourceFile + " for " + fullResourceKey);

                return localizedString;
            }
            catch (System.Exception ex)
            {
                if (LoggingServiceInstance != null) LoggingServiceInstance.LogUnexpected("Unexpected exception while retrieving localization in " + ResourceFile + " for " + fullResourceKey + ": " + ex.ToString());
                return fullResourceKey;
            }
        }

        /// <summary>
        /// May be null; each use in this class checks for null, so localization then works without
        /// logging.
        /// </summary>
        public abstract LoggingServiceBase LoggingServiceInstance { get; }
        public abstract string ResourceFile { get; }
    }
}
