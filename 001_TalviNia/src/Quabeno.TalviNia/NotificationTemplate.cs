namespace Quabeno.TalviNia
{
    /// <summary>
    /// Describes available notification templates.
    /// </summary>
    public enum NotificationTemplate
    {
        /// <summary>
        /// When user shares new file(s).
        /// </summary>
        FilesWereShared,
        /// <summary>
        /// When user shared his maximal amount of times.
        /// </summary>
        ShareLimitReached,
        /// <summary>
        /// When user gave new feedback.
        /// </summary>
        FeedbackNewUser,
        /// <summary>
        /// When user reported wrong file.
        /// </summary>
        FeedbackWrongFile,
        /// <summary>
        /// When user provided new file when needed.
        /// </summary>
        FeedbackShareAgain,
        /// <summary>
        /// When user uploads new file (public form).
        /// </summary>
        UploadNotification,
        /// <summary>
        /// When user downloads file (public form).
        /// </summary>
        DownloadNotification
    }
}
