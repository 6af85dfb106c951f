/*
 * Stores one product's license text as a property of the local SharePoint farm and checks a parsed
 * ProductLicense against the running product and farm, by overriding the LoadLicenseData,
 * SaveLicenseData and ValidateLicense hooks. Subclasses supply the product ID, version and an
 * optional logger. Loading swallows failures, logging them when a logger exists and returning
 * string.Empty, while saving logs and rethrows, so a failed save reaches the caller.
 */
using System;
using Quabeno.Tools.Core;
using Quabeno.Tools.Core.Licensing;
using Quabeno.Tools.SharePoint.Extensions;
using Quabeno.Tools.SharePoint.Services.Logging;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    /// <summary>
    /// A SharePoint license manager implementation that stores licenses in the DB.
    /// </summary>
    public abstract class LicenseServiceBase : LicenseManagerBase<ProductLicense>
    {
        private const string PropertyKeyPrefix = "LSlicense_";

        /// <summary>
        /// May be null; every log call below checks for that first.
        /// </summary>
        public abstract LoggingServiceBase LoggingServiceInstance { get; }
        public abstract Guid ProductId { get; }
        public abstract VersionNumber ProductVersion { get; }

        /// <summary>
        /// The prefix is followed by ProductId's default Guid text, so each product reads and
        /// writes its own farm property.
        /// </summary>
        public string PropertyKey
        {
            get
            {
                return PropertyKeyPrefix + ProductId;
            }
        }

        protected override string LoadLicenseData()
        {
            SPFarm farm = null;
            // SPFarm.Local is read in its own try so an unavailable farm is logged apart from a
            // failed property read.
            try
            {
                farm = SPFarm.Local;
            }
            catch (Exception x)
            {
                if (LoggingServiceInstance != null)
                {
                    LoggingServiceInstance.LogUnexpected("No farm available to get licensing data for \"" + ProductId + "\": " + x.ToString());
                }
                return string.Empty;
            }

            try
            {
                object licenseData = farm.Properties[PropertyKey];
                // A missing property yields string.Empty; any other value goes through
                // Convert.ToString.
                return licenseData == null ? string.Empty : Convert.ToString(licenseData);
            }
            catch (Exception x)
            {
                if (LoggingServiceInstance != null)
                {
                    LoggingServiceInstance.LogUnexpected("Failed to get licensing data for \"" + ProductId + "\": " + x.ToString());
                }
                return string.Empty;
            }
        }

        protected override void SaveLicenseData(string licenseData)
        {
            SPFarm farm;
            try
            {
                farm = SPFarm.Local;
            }
            catch (Exception x)
            {
                if (LoggingServiceInstance != null)
                {
                    LoggingServiceInstance.LogUnexpected("No farm available to store licensing data for \"" + ProductId + "\": " + x.ToString());
                }
                // Unlike loading, saving rethrows after logging so the caller learns the license
                // was not stored.
                throw;
            }

            try
            {
                // Null license text is stored as string.Empty, and farm.Update() persists the
                // changed property.
                farm.Properties[PropertyKey] = licenseData ?? string.Empty;
                farm.Update();
                if (LoggingServiceInstance != null)
                {
                    LoggingServiceInstance.LogHigh("Successfully stored license data to \"" + PropertyKey + "\"");
                }
            }
            catch (Exception x)
            {
                if (LoggingServiceInstance != null)
                {
                    LoggingServiceInstance.LogUnexpected("Failed to store licensing data for \"" + ProductId + "\": " + x.ToString());
                }
                throw;
            }
        }

        protected override LicenseValidationResult ValidateLicense(ProductLicense license)
        {
            // Each failed check adds its own code, so the total records every failure at once: a
            // wrong product ID on an expired license gives 4096 + 512 = 4608, with both messages
            // appended to info.
            long validationCode = 0;
            string info = string.Empty;

            if (license.ProductId != this.ProductId)
            {
                validationCode += ProductLicenseValidationCode.InvalidProductId;
                info += "Invalid product ID. ";
            }


            // Fails a license issued for an older version than the running product; the same or a
            // newer version passes.
            if (license.ProductVersion < this.ProductVersion)
            {
                validationCode += ProductLicenseValidationCode.InvalidProductVersion;
                info += "Product version is higher then licensed product version. ";
            }

            if (license.ExpiryDate < DateTime.Now)
            {
                validationCode += ProductLicenseValidationCode.ExpiredByDate;
                info += "License has expired by date. ";
            }

            if (license.FarmId != Guid.Empty && license.FarmId != SPFarm.Local.Id)
            {
                validationCode += ProductLicenseValidationCode.InvalidFarmId;
                info += "Invalid farm ID. ";
            }

            // A limit of int.MaxValue skips counting web front ends; any other limit fails when
            // the farm has more, e.g. a limit of 2 with 3 counted.
            if (license.WebFrontendServers != int.MaxValue)
            {
                //check the amount of WFE's installed in the farm
                int wfeCount = SPFarm.Local.CountWebFrontendServers();

                //validate number of WFE's
                if (license.WebFrontendServers < wfeCount)
                {
                    validationCode += ProductLicenseValidationCode.InvalidWebFrontendServers;
                    info += "There are more WFEs (currently " + wfeCount + ") as supported by the license";
                }
            }

            if (validationCode != 0)
            {
                return new LicenseValidationResult(validationCode, info);
            }

            return LicenseValidationResult.Valid;
        }

    }

    /// <summary>
    /// Each code is a distinct power of two, so sums in ValidateLicense never overlap.
    /// </summary>
    internal class ProductLicenseValidationCode : LicenseValidationCode
    {
        public const long ExpiredByDate = 512;
        public const long ExpiredByDays = 1024; //unused
        public const long InvalidFarmId = 2048;
        public const long InvalidProductId = 4096;
        public const long InvalidProductVersion = 8192;
        public const long InvalidWebFrontendServers = 16384;
    }
}
