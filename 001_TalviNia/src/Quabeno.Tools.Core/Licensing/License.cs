using System;

namespace Quabeno.Tools.Core.Licensing
{
    /// <summary>
    /// Base License type
    /// </summary>
    public class License
    {
        /// <summary>
        /// Initializes a new instance of <see cref="License"/>.
        /// </summary>
        public License()
        {
            // Every new license starts as NotValidated, so IsValid stays false until GetLicense
            // assigns a result code.
            ValidationCode = LicenseValidationCode.NotValidated;
            ValidationMessage = string.Empty;
        }
        /// <summary>
        /// Gets the validation code.
        /// </summary>
        public long ValidationCode { get; internal set; }

        /// <summary>
        /// Gets the (internal) validation messages.
        /// </summary>
        public string ValidationMessage { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the license is valid.
        /// </summary>
        public bool IsValid { get { return ValidationCode == LicenseValidationCode.Valid; } }

        /// <summary>
        /// Gets a value indicating the schema version of the license.
        /// </summary>
        public VersionNumber SchemaVersion { get; protected set; }

        /// <summary>
        /// Updates the license properties from serialized data.
        /// </summary>
        /// <param name="licenseData">Parsed license data.</param>
        /// <remarks><paramref name="licenseData"/> contains the partly parsed content of
        /// Rows collection</remarks>
        protected internal virtual void InitializeFromLicenseData( LicenseData licenseData )
        {
            if ( licenseData == null )
            {
                throw new ArgumentNullException( "licenseData" );
            }

            // Only the schema version is read here. Overrides can read further rows by key through
            // the licenseData indexer.
            SchemaVersion = new VersionNumber( licenseData.SchemaVersion );
        }
    }
}
