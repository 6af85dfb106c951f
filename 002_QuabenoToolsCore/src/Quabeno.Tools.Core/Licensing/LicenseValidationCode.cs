namespace Quabeno.Tools.Core.Licensing
{
    internal class LicenseValidationCode
    {
        /// <summary>
        /// Indicates that license validation has not been executed
        /// </summary>
        public const long NotValidated = 0;

        /// <summary>
        /// Indicates that license data has been validated
        /// </summary>
        public const long Valid = 1;

        /// <summary>
        /// Indicates that the license data is null/missing
        /// </summary>
        public const long Missing = 2;

        /// <summary>
        /// Indicates that the license data is on an invalid data storage format
        /// </summary>
        public const long InvalidStorage = 4;

        /// <summary>
        /// Indicates that the license data is invalid and couldn't be deserialized into a license data object
        /// </summary>
        public const long InvalidDeserialization = 8;

        /// <summary>
        /// Indicates that the license data is invalid and the deserializer returned a null object
        /// </summary>
        public const long InvalidNullDeserialization = 16;

        /// <summary>
        /// Indicates that the license data is invalid
        /// </summary>
        public const long InvalidData = 32;

        /// <summary>
        /// Indicates that the license data signature is invalid, licence data may have been tampered
        /// </summary>
        public const long InvalidSignature = 64;

        /// <summary>
        /// Indicates that an exception occurred while checking the license data signature, licence data may have been tampered
        /// </summary>
        public const long SignatureCheckFailed = 128;

        /// <summary>
        /// Indicates that license data other criteria has failed, a custom validation failed
        /// </summary>
        public const long ValidationFailed = 256;
    }
}
