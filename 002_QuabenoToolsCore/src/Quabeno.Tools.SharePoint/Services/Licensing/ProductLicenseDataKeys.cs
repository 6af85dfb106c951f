namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    /// <summary>
    /// Identifiers for licensing key data
    /// </summary>
    internal static class ProductLicenseDataKeys
    {
        /// <summary>
        /// Creation date
        /// </summary>
        public const string CreationDate = "CreationDate";

        /// <summary>
        /// Expiry date
        /// </summary>
        public const string ExpiryDate = "ExpiryDate";

        /// <summary>
        /// Expirey days (after creation)
        /// </summary>
        public const string ExpiryDays = "ExpiryDays";

        /// <summary>
        /// Farm identifier
        /// </summary>
        public const string FarmId = "Farm";

        /// <summary>
        /// Licensee
        /// </summary>
        public const string Licensee = "Licensee";

        /// <summary>
        /// License type identifier (<see cref="ProductLicenseType"/>).
        /// </summary>
        public const string LicenseType = "LicenseType";

        /// <summary>
        /// Used product version
        /// </summary>
        public const string ProductVersion = "ProductVersion";

        /// <summary>
        /// Product identifier
        /// </summary>
        public const string ProductId = "Product";

        /// <summary>
        /// Product edition identifier
        /// </summary>
        public const string ProductEditionId = "ProductEdition";

        /// <summary>
        /// Number of allowed web front end servers
        /// </summary>
        public const string WebFrontendServers = "WebFrontendServers";

        /// <summary>
        /// Software assurance identifier
        /// </summary>
        public const string SoftwareAssurance = "SoftwareAssurance";
    }
}
