/*
 * Stores and checks product licenses for a SharePoint farm. The license text is read from and
 * written to the local farm's property bag under a key made from a fixed prefix and ProductId. A
 * failed load only logs and returns an empty string, while a failed save logs and rethrows.
 * ValidateLicense compares a parsed ProductLicense against the product ID, version, current UTC
 * time, farm ID and web front-end count. It adds one ProductLicenseValidationCode flag per failed
 * check and joins the matching messages.
 */
using Quabeno.Tools.Core;
using Quabeno.Tools.Core.Licensing;
using Quabeno.Tools.SharePoint.Extensions;
using Quabeno.Tools.SharePoint.Services.Logging;

using Microsoft.SharePoint.Administration;

using System;

namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    public abstract class LicenseServiceBase : LicenseManagerBase<ProductLicense>
    {
        #region Constants

        /// <summary>
        /// The prefix is joined with ProductId in its default hyphenated form, so each product gets
        /// its own property bag entry.
        /// </summary>
        private const String PropertyKeyPrefix = "LSlicense_";

        #endregion

        #region Abstracts

        public abstract LoggingServiceBase LoggingServiceInstance { get; }

        public abstract Guid ProductId { get; }

        public abstract VersionNumber ProductVersion { get; }

        #endregion

        #region Constructors

        protected LicenseServiceBase() : base()
        {
        }

        #endregion

        #region Properties

        public String PropertyKey
        {
            get
            {
                return LicenseServiceBase.PropertyKeyPrefix + this.ProductId;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Never throws. An unreachable farm, a read error and a missing property all give
        /// String.Empty.
        /// </summary>
        protected override String LoadLicenseData()
        {
            SPFarm farm = null;

            try
            {
                farm = SPFarm.Local;
            }
            catch (Exception ex)
            {
                if (this.LoggingServiceInstance != null)
                {
                    this.LoggingServiceInstance.LogUnexpected("No farm available to get licensing data for \"" + this.ProductId + "\": " + ex.ToString());
                }

                return String.Empty;
            }

            try
            {
                // A missing key yields null here, which is turned into String.Empty below.
                Object propertyValue = farm.Properties[this.PropertyKey];

                if (propertyValue != null)
                {
                    return Convert.ToString(propertyValue);
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (Exception ex)
            {
                if (this.LoggingServiceInstance != null)
                {
                    this.LoggingServiceInstance.LogUnexpected("Failed to get licensing data for \"" + this.ProductId + "\": " + ex.ToString());
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Unlike loading, every failure is logged and then rethrown so the caller knows nothing
        /// was stored.
        /// </summary>
        protected override void SaveLicenseData(String licenseData)
        {
            SPFarm farm = null;

            try
            {
                farm = SPFarm.Local;
            }
            catch (Exception ex)
            {
                if (this.LoggingServiceInstance != null)
                {
                    this.LoggingServiceInstance.LogUnexpected("No farm available to store licensing data for \"" + this.ProductId + "\": " + ex.ToString());
                }

                throw;
            }

            try
            {
                // A null license is stored as an empty string. farm.Update persists the property
                // bag change, and without it the new value is not saved.
                farm.Properties[this.PropertyKey] = licenseData ?? String.Empty;
                farm.Update();

                if (this.LoggingServiceInstance != null)
                {
                    this.LoggingServiceInstance.LogHigh("Successfully stored license data to \"" + this.PropertyKey + "\"");
                }
            }
            catch (Exception ex)
            {
                if (this.LoggingServiceInstance != null)
                {
                    this.LoggingServiceInstance.LogUnexpected("Failed to store licensing data for \"" + this.ProductId + "\": " + ex.ToString());
                }

                throw;
            }
        }

        protected override LicenseValidationResult ValidateLicense(ProductLicense license)
        {
            // Each flag is added at most once and the flags are distinct powers of two, so the sum
            // matches a bitwise OR. For example, an expired license bound to another farm gives
            // 512 + 2048 = 2560.
            Int64 code = 0;
            String message = String.Empty;

            #region Product ID

            if (license.ProductId != this.ProductId)
            {
                code += ProductLicenseValidationCode.InvalidProductId;
                message += "Invalid product ID. ";
            }

            #endregion

            #region Product version

            // Fails when the license was issued for a lower version than the running product
            // version.
            if (license.ProductVersion < this.ProductVersion)
            {
                code += ProductLicenseValidationCode.InvalidProductVersion;
                message += "Product version is higher then licensed product version. ";
            }

            #endregion

            #region Expiry date

            // Both sides are UTC, because ProductLicense converts ExpiryDate to UTC when parsing.
            if (license.ExpiryDate < DateTime.UtcNow)
            {
                code += ProductLicenseValidationCode.ExpiredByDate;
                message += "License has expired by date. ";
            }

            #endregion

            #region Farm ID

            // A license with an empty farm ID is not tied to a farm and passes this check on any
            // farm.
            if (license.FarmId != Guid.Empty  && license.FarmId != SPFarm.Local.Id)
            {
                code += ProductLicenseValidationCode.InvalidFarmId;
                message += "Invalid farm ID. ";
            }

            #endregion

            #region Web servers

            // Int32.MaxValue stands for no limit, so the front-end servers are only counted when a
            // finite limit is set. A limit of 2 in a farm with 3 adds 16384.
            if (license.WebFrontendServers != Int32.MaxValue)
            {
                Int32 webFrontendServers = SPFarm.Local.CountWebFrontendServers();

                if (license.WebFrontendServers < webFrontendServers)
                {
                    code += ProductLicenseValidationCode.InvalidWebFrontendServers;
                    message += "There are more WFEs (currently " + webFrontendServers + ") as supported by the license";
                }
            }

            #endregion

            // Any failed check returns the combined code with the messages. Otherwise the shared
            // Valid result is returned.
            if (code != 0)
            {
                return new LicenseValidationResult(code, message);
            }
            return LicenseValidationResult.Valid;
        }

        #endregion
    }
}
