/*
 * Holds a product license's fields, filled from parsed license data; setters are protected, so
 * only this class and subclasses change them.
 */
using System;
using Quabeno.Tools.Core;
using Quabeno.Tools.Core.Licensing;

namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    /// <summary>
    /// Product license data
    /// </summary>
    public class ProductLicense : License
    {
        public DateTime CreationDate { get; protected set; }

        public DateTime ExpiryDate { get; protected set; }

        public int ExpiryDays { get; protected set; }

        public Guid FarmId { get; protected set; }

        public string Licensee { get; protected set; }

        public ProductLicenseType LicenseType { get; protected set; }

        public Guid ProductEditionId { get; protected set; }

        public Guid ProductId { get; protected set; }

        public VersionNumber ProductVersion { get; protected set; }

        public bool SoftwareAssurance { get; protected set; }

        public int WebFrontendServers { get; protected set; }

        protected internal override void InitializeFromLicenseData(LicenseData licenseData)
        {
            // Base fields are filled first. If the indexer yields null, Convert leaves dates,
            // counts and the boolean at DateTime.MinValue, 0 and false, while new Guid and
            // Enum.Parse throw; only Licensee falls back to string.Empty.
            base.InitializeFromLicenseData(licenseData);
            CreationDate = Convert.ToDateTime(licenseData["CreationDate"]);
            ExpiryDate = Convert.ToDateTime(licenseData["ExpiryDate"]);
            ExpiryDays = Convert.ToInt32(licenseData["ExpiryDays"]);
            FarmId = new Guid(licenseData["Farm"]);
            Licensee = licenseData["Licensee"] ?? string.Empty;
            // Enum.Parse here is case-sensitive and also accepts numeric text.
            LicenseType = (ProductLicenseType)Enum.Parse(typeof(ProductLicenseType), licenseData["LicenseType"]);
            ProductEditionId = new Guid(licenseData["ProductEdition"]);
            ProductId = new Guid(licenseData["Product"]);
            ProductVersion = new VersionNumber(licenseData["ProductVersion"]);
            SoftwareAssurance = Convert.ToBoolean(licenseData["SoftwareAssurance"]);
            WebFrontendServers = Convert.ToInt32(licenseData["WebFrontendServers"]);
        }
    }
}
