namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Contains available providioning types that can be used
    /// when creating definitions.
    /// </summary>
    public enum ProvisioningType
    {
        /// <summary>
        /// Create object. If object already exists, exception will be 
        /// thrown.
        /// </summary>
        Create,
        /// <summary>
        /// Create object if it doesn't exist. If object with same name
        /// exists, the existing one will be used.
        /// </summary>
        Ensure
    }
}
