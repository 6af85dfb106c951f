/*
 * String key names for product license data entries: dates, expiry days, farm, licensee, license
 * type, product, edition, version, software assurance and front-end servers.
 */
namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    internal static class ProductLicenseDataKeys
    {
        public const string CreationDate = "CreationDate";
        public const string ExpiryDate = "ExpiryDate";
        public const string ExpiryDays = "ExpiryDays";
        /// <summary>
        /// The key strings drop the "Id" suffix, for example FarmId is "Farm" and ProductId is
        /// "Product".
        /// </summary>
        public const string FarmId = "Farm";
        public const string Licensee = "Licensee";
        public const string LicenseType = "LicenseType";
        public const string ProductEditionId = "ProductEdition";
        public const string ProductId = "Product";
        public const string ProductVersion = "ProductVersion";
        public const string SoftwareAssurance = "SoftwareAssurance";
        public const string WebFrontendServers = "WebFrontendServers";
    }
}
