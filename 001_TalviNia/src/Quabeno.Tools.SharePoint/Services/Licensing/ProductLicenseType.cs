namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    /// <summary>
    /// Represents license types.
    /// </summary>
    public enum ProductLicenseType
    {
        /// <summary>
        /// Limited version.
        /// </summary>
        Demo,
        /// <summary>
        /// Unlimited version for testing.
        /// </summary>
        Test,
        /// <summary>
        /// Unlimited version for development.
        /// </summary>
        Developer,
        /// <summary>
        /// Unlimited version.
        /// </summary>
        Production
    }
}
