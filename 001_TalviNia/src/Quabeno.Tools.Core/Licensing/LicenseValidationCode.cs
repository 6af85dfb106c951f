namespace Quabeno.Tools.Core.Licensing
{
    /// <summary>
    /// Contains license validation codes.
    /// </summary>
    /// <remarks>This content could be implemented using an enum, too</remarks>
    internal class LicenseValidationCode
    {
        /// <summary>
        /// License not validated yet.
        /// </summary>
        public const long NotValidated = 0L;

        ///<summary>
        /// Lincense Ok.
        /// </summary>
        public const long Valid = 1L;

        /// <summary>
        /// No license could be found.
        /// </summary>
        public const long Missing = 2L;

        /// <summary>
        /// Invalid license storage.
        /// </summary>
        /// <remarks>Some exception while storage access</remarks>
        public const long InvalidStorage = 4L;

        /// <summary>
        /// Data could not be deserialized correctly.
        /// </summary>
        /// <remarks>Invalid license data</remarks>
        public const long InvalidDeserialization = 8L;

        /// <summary>
        /// No data could be deserialized.
        /// </summary>
        /// <remarks>Custom error handling evades proper check for null data...</remarks>
        public const long InvalidNullDeserialization = 16L;

        /// <summary>
        /// An unspecified license data error.
        /// </summary>
        public const long InvalidData = 32L;

        /// <summary>
        /// Invalid or missing license signature.
        /// </summary>
        public const long InvalidSignature = 64L;

        /// <summary>
        /// An exception occured while checking the signature.
        /// </summary>
        public const long SignatureCheckFailed = 128L;

        /// <summary>
        /// An exception occured while custom license validation.
        /// </summary>
        public const long ValidationFailed = 256L;
    }
}
