namespace Quabeno.TalviNia
{
    /// <summary>
    /// Defines status for sharing.
    /// </summary>
    public enum SharingStatus
    {
        /// <summary>
        /// Sharing has not been created yet.
        /// </summary>
        Disabled,
        /// <summary>
        /// Expired.
        /// </summary>
        Expired,
        /// <summary>
        /// Expired and should send notification.
        /// </summary>
        ExpiredSendNotification,
        /// <summary>
        /// Invalidated by Administrator.
        /// </summary>
        Invalid,
        /// <summary>
        /// Active.
        /// </summary>
        Active
    }
}
