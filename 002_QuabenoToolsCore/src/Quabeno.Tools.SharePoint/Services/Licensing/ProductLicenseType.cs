namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    /// <summary>
    /// Provides types of product licenses
    /// </summary>
    public enum ProductLicenseType
    {
        /// <summary>
        /// Limited demo license
        /// </summary>
        Demo,

        /// <summary>
        /// Limited test license
        /// </summary>
        Test,

        /// <summary>
        /// Limited developer license
        /// </summary>
        Developer,

        /// <summary>
        /// Unlimited production license
        /// </summary>
        Production
    }
}
