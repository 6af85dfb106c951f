namespace Quabeno.TalviNia
{
    /// <summary>
    /// Describes mode for file view.
    /// </summary>
    public enum FileModes
    {
        /// <summary>
        /// Preview file URL.
        /// </summary>
        Display,
        /// <summary>
        /// Download file URL.
        /// </summary>
        Download,
        /// <summary>
        /// Manage file - edit rights are required.
        /// </summary>
        Manage
    }
}
