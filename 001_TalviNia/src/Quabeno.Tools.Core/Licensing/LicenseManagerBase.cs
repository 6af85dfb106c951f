using System;
using System.IO;
using System.Xml;
using Quabeno.Tools.Core.Extensions;

namespace Quabeno.Tools.Core.Licensing
{
    /// <summary>
    /// A license manager implementation.
    /// </summary>
    /// <typeparam name="T">Custom license type inheriting <see cref="License"/>.</typeparam>
    public abstract class LicenseManagerBase<T> where T : License, new()
    {
        /// <summary>
        /// Base64 encoded public key certificate used to check license signatures.
        /// </summary>
        private const string PublicKey = "PUBLIC_KEY_CERTIFICATE_BASE64_PLACEHOLDER";

        /// <summary>
        /// Loads the license data from the storage.
        /// </summary>
        /// <returns>The raw license data.</returns>
        /// <remarks>Must not throw by design</remarks>
        protected abstract string LoadLicenseData();

        /// <summary>
        /// Stores the raw license data.
        /// </summary>
        /// <param name="licenseData">The raw license data.</param>
        /// <remarks>Must not throw by design</remarks>
        protected abstract void SaveLicenseData( string licenseData );

        /// <summary>
        /// Validates the instance of the given license.
        /// </summary>
        /// <param name="license">The license to validate.</param>
        /// <returns>A <see cref="LicenseValidationResult"/>.</returns>
        /// <remarks>Implemented in example by <see cref="FileLicenseManager"/>
        /// Must not throw by design.</remarks>
        protected abstract LicenseValidationResult ValidateLicense( T license );

        /// <summary>
        /// Runs the full check on every call: load, empty check, parse, signature, initialize, then
        /// custom validation. Each failure returns a fresh T with its own code and message instead
        /// of throwing, so callers only need to inspect ValidationCode.
        /// </summary>
        public T GetLicense()
        {
            string licenseData = null;

            // Step 1
            // Load license from whatever storage we have
            try
            {
                licenseData = LoadLicenseData();
            }
            catch ( Exception e )
            {
                // No license could be found because of an exception
                var r = new T();
                r.ValidationCode = LicenseValidationCode.InvalidStorage;
                r.ValidationMessage = "Invalid license data storage: " + e.ToString();

                return r;
            }

            // Step 2
            // Check if there is any license saved
            // NOTE: This is not really an error case, the customer might just
            // want to activate this product. I'll keep this in our model of
            // validation/error handling anyways, we will see in the future if
            // this is really needful...
            if ( licenseData == null || string.IsNullOrEmpty( licenseData.Trim() ) )
            {
                // There is no license data at all
                var r = new T();
                // Whitespace-only data also counts as missing. This is also what an absent file
                // gives through FileLicenseManager.
                r.ValidationCode = LicenseValidationCode.Missing;
                r.ValidationMessage = "No license data found";

                return r;
            }

            // Step 3
            // Deserialize the license data
            // NOTE: It might not be neccessary to catch errors here, since this
            // can be a valuable information
            var licenseDataParts = default( LicenseData );
            try
            {
                // Parsing runs before the signature check, so malformed XML is reported as
                // InvalidDeserialization rather than as a signature problem.
                licenseDataParts = new LicenseData( licenseData );
            }
            catch ( Exception e )
            {
                // Failed to deserialize license data
                var r = new T();
                r.ValidationCode = LicenseValidationCode.InvalidDeserialization;
                r.ValidationMessage = "Failed to deserialize license data: " + e.ToString();

                return r;
            }

            if ( licenseDataParts == null )
            {
                // Should never happen, but ...
                var r = new T();
                r.ValidationCode = LicenseValidationCode.InvalidNullDeserialization;
                r.ValidationMessage = "Deserialized license data is null";

                return r;
            }

            // Step 4
            // Validate the digital signature
            try
            {
                // We don't have to load the document 2 times and could cache the
                // data within the parsed LicenseData instance. But I want this function
                // to be reevaluable. A bit slow, but it works. Another way of
                // caching this object could be resetting the underlying XML data om
                // the license after successfully parsed LicenseData/signed.
                var licenseAsXml = new XmlDocument();
                licenseAsXml.XmlResolver = null;
                // The raw stored text is parsed again so the signature is checked against it.
                // External resolution is disabled here as in LicenseData.
                licenseAsXml.LoadXml( licenseData );

                // A key constant that is not valid Base64 throws FormatException here. That ends
                // in SignatureCheckFailed, not InvalidSignature.
                if ( !licenseAsXml.ValidateSignature( Convert.FromBase64String( LicenseManagerBase<T>.PublicKey ) ) )
                {
                    var r = new T();
                    r.ValidationCode = LicenseValidationCode.InvalidSignature;
                    r.ValidationMessage = "Invalid signature";

                    return r;
                }
            }
            catch ( Exception e )
            {
                var r = new T();
                r.ValidationCode = LicenseValidationCode.SignatureCheckFailed;
                r.ValidationMessage = "Failed to check signature: " + e.ToString();

                return r;
            }

            // Only a license whose signature passed gets its properties filled from the parsed
            // rows.
            var license = new T();
            try
            {
                license.InitializeFromLicenseData( licenseDataParts );
            }
            catch ( Exception e )
            {
                var r = new T();
                r.ValidationCode = LicenseValidationCode.InvalidData;
                r.ValidationMessage = "Failed to initialize license: " + e.ToString();
                return r;
            }

            try
            {
                var license_validationState = ValidateLicense( license );
                // The subclass result decides the final code. A ValidateLicense returning default
                // gives code 0 (NotValidated), so IsValid is false.
                license.ValidationCode = license_validationState.Code;
                license.ValidationMessage = license_validationState.Message ?? string.Empty;
            }
            catch ( Exception e )
            {
                var r = new T();
                r.ValidationCode = LicenseValidationCode.ValidationFailed;
                r.ValidationMessage = "Failed to initialize validate license: " + e.ToString();
                return r;
            }

            return license;
        }

        /// <summary>
        /// Copies a license to the underlying license storage.
        /// </summary>
        /// <param name="filePath">The file containing the license.</param>
        public void ImportLicenseFromFile( string filePath )
        {
            // Import copies the text without checking it. Validation happens only on the next
            // GetLicense.
            var licenseData = File.ReadAllText( filePath );
            ImportLicenseFromString( licenseData );
        }
        /// <summary>
        /// Copies a license to the underlying license storage.
        /// </summary>
        /// <param name="licenseData">The raw license data.</param>
        public void ImportLicenseFromString( string licenseData )
        {
            SaveLicenseData( licenseData );
        }
    }
}
