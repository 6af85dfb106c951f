using System;
using System.Globalization;
using Quabeno.Tools.SharePoint.Services.Logging;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.Tools.SharePoint.Services.Localization
{
    /// <summary>
    /// Simple base implementation for service that provide access to localization values and images
    /// </summary>
    public abstract class LocalizationServiceBase
    {
        /// <summary>
        /// Should return a (singleton) reference to the generic logging service
        /// for this product/service.
        /// </summary>
        public abstract LoggingServiceBase LoggingServiceInstance { get; }

        /// <summary>
        /// Should return the name of the resource file that is be used,
        /// like Resources/CT23_SharedResources.resx
        /// </summary>
        public abstract string ResourceFile { get; }

        /// <summary>
        /// Gets a localized string for a given key for the current SPContext
        /// </summary>
        /// <param name="resourceKey">The localization key. Can be either key or full resource base key ($Resources:key;)</param>
        /// <returns>The localization for the key or Resources:key; if not found</returns>
        public string GetLocalizedString(string resourceKey)
        {
            return GetLocalizedString(resourceKey, CultureInfo.CurrentUICulture.LCID);
        }

        /// <summary>
        /// Gets a localized string for a given key for the specified language
        /// </summary>
        /// <param name="resourceKey">The localization key. Can be either key or full resource base key ($Resources:key;)</param>
        /// <param name="lcid">The relevant LCID.</param>
        /// <returns>The localization for the key or $Resources:key; if not found</returns>
        public string GetLocalizedString(string resourceKey, uint lcid)
        {
            // The unsigned LCID is cast to int here and cast back to uint before SPUtility is
            // called.
            return GetLocalizedString(resourceKey, (int)lcid);
        }

        /// <summary>
        /// Gets a localized string for a given key for the specified language
        /// </summary>
        /// <param name="resourceKey">The localization key. Can be either key or full resource base key ($Resources:key;)</param>
        /// <param name="lcid">The relevant LCID.</param>
        /// <returns>The localization for the key or Resources:key; if not found</returns>
        public string GetLocalizedString(string resourceKey, int lcid)
        {
            // The key is normalized to the full token form, so "Title" and "$Resources:Title;"
            // both become "$Resources:Title;".
            string res = resourceKey.StartsWith("$Resources:") ? resourceKey : "$Resources:" + resourceKey;
            res = res.EndsWith(";") ? res : res + ";";
            try
            {
                string localization = SPUtility.GetLocalizedString(res, ResourceFile, (uint)lcid);
                // SPUtility returns the token unchanged when it finds no entry, so an equal string
                // means the key is missing from ResourceFile.
                if (res == localization && this.LoggingServiceInstance != null)
                {
                    this.LoggingServiceInstance.LogMonitorable("No localization found in " + ResourceFile + " for " + res);
                }
                // When nothing is found, the normalized token itself is returned, so callers
                // always get a displayable string.
                return localization;
            }
            catch (Exception x)
            {
                if (this.LoggingServiceInstance != null)
                {
                    this.LoggingServiceInstance.LogUnexpected("Unexpected exception while retrieving localization in " + ResourceFile + " for " + res + ": " + x.ToString());
                }
                // On failure the normalized token is returned as well, so a lookup error looks the
                // same to callers as a missing key.
                return res;
            }
        }

    }
}
