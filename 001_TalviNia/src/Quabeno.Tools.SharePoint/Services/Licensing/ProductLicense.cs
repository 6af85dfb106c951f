/*
 * Holds the product-specific license fields and fills them from named entries of LicenseData after
 * the base class has done its own initialization.
 */
using Quabeno.Tools.Core;
using Quabeno.Tools.Core.Licensing;
using Microsoft.SharePoint.Administration;

using System;
using System.Globalization;

namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    public class ProductLicense : License
    {
        #region Properties

        public DateTime CreationDate { get; protected set; }

        public DateTime ExpiryDate { get; protected set; }

        public Int32 ExpiryDays { get; protected set; }

        public Guid FarmId { get; protected set; }

        public String Licensee { get; protected set; }

        public ProductLicenseType LicenseType { get; protected set; }

        public Guid ProductEditionId { get; protected set; }

        public Guid ProductId { get; protected set; }

        public VersionNumber ProductVersion { get; protected set; }

        public Boolean SoftwareAssurance { get; protected set; }

        public Int32 WebFrontendServers { get; protected set; }

        #endregion

        #region Methods

        protected internal override void InitializeFromLicenseData(LicenseData licenseData)
        {
            base.InitializeFromLicenseData(licenseData);

            this.CreationDate = Convert.ToDateTime(licenseData["CreationDate"]);
            // ExpiryDate is parsed with the invariant culture, a value without an offset is taken
            // as UTC, and the result is stored as UTC. CreationDate above uses Convert.ToDateTime
            // and the current culture instead.
            this.ExpiryDate = DateTimeOffset.Parse(licenseData["ExpiryDate"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).UtcDateTime;
            this.ExpiryDays = Convert.ToInt32(licenseData["ExpiryDays"]);
            // The Guid constructor and Enum.Parse throw on a null or malformed value. The Convert
            // calls turn a null string into 0, false or DateTime.MinValue.
            this.FarmId = new Guid(licenseData["Farm"]);
            // A missing licensee becomes an empty string.
            this.Licensee = licenseData["Licensee"] ?? String.Empty;
            this.LicenseType = (ProductLicenseType)Enum.Parse(typeof(ProductLicenseType), licenseData["LicenseType"]);
            this.ProductEditionId = new Guid(licenseData["ProductEdition"]);
            this.ProductId = new Guid(licenseData["Product"]);
            this.ProductVersion = new VersionNumber(licenseData["ProductVersion"]);
            this.SoftwareAssurance = Convert.ToBoolean(licenseData["SoftwareAssurance"]);
            this.WebFrontendServers = Convert.ToInt32(licenseData["WebFrontendServers"]);
        }

        #endregion
    }
}
