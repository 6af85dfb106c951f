namespace Quabeno.TalviNia.Data
{
    /// <summary>
    /// Contains file statuses.
    /// </summary>
    public enum FileStatus
    {
        /// <summary>
        /// Default. Status was not refreshed.
        /// </summary>
        Invalid,
        /// <summary>
        /// Incorrect file type for upload.
        /// </summary>
        ErrorInvalidFileType,
        /// <summary>
        /// File size is 0 bytes. Cannot upload.
        /// </summary>
        ErrorInvalidFileSizeIsZero,
        /// <summary>
        /// Unknown error occured.
        /// </summary>
        Error,
        /// <summary>
        /// Success.
        /// </summary>
        Success,
        /// <summary>
        /// This version was overwritten by a newer one.
        /// </summary>
        Old,
        /// <summary>
        /// Used for link retrieval mode.
        /// </summary>
        Link,
        /// <summary>
        /// User does not have right to update file.
        /// </summary>
        InsufficientRights
    }
}
