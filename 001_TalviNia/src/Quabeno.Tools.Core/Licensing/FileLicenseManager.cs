using System;
using System.IO;

namespace Quabeno.Tools.Core.Licensing
{
    /// <summary>
    /// A license manager based upon filesystem storage.
    /// </summary>
    /// <typeparam name="T">Custom license type inheriting <see cref="License"/>.</typeparam>
    internal class FileLicenseManager<T> : LicenseManagerBase<T> where T : License, new()
    {
        /// <summary>
        /// Initializes a new instance of <see cref="FileLicenseManager{T}"/>.
        /// </summary>
        /// <param name="filePath">Filesystem path to store license data.</param>
        public FileLicenseManager( string filePath )
            : base()
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Gets the filesystem path to store license data.
        /// </summary>
        public string FilePath { get; protected set; }

        /// <summary>
        /// Loads license data from filesystem.
        /// </summary>
        /// <returns>The license data.</returns>
        protected override string LoadLicenseData()
        {
            // A null path or an absent file reads as empty data. GetLicense reports that as a
            // missing license, not as a storage error.
            if ( FilePath == null || !File.Exists( FilePath ) )
            {
                return string.Empty;
            }

            return File.ReadAllText( FilePath );
        }

        /// <summary>
        /// Saves the raw license data to filesystem.
        /// </summary>
        /// <param name="licenseData">The license data.</param>
        protected override void SaveLicenseData( string licenseData )
        {
            // Saving needs a target, so a null or empty path throws here. Loading instead treats
            // the same path as no license.
            if ( string.IsNullOrEmpty( FilePath ) )
            {
                throw new InvalidOperationException( "FilePath may not be empty or null" );
            }

            // Null data is written as an empty file, which loads later as a missing license.
            File.WriteAllText( FilePath, licenseData ?? string.Empty );
        }

        /// <summary>
        /// Validates the custom license.
        /// Does nothing in this base implementation.
        /// </summary>
        /// <param name="license">The custom license to validate.</param>
        /// <returns><see cref="LicenseValidationResult.Valid"/></returns>
        protected override LicenseValidationResult ValidateLicense( T license )
        {
            // Every license that passes parsing, the signature check and initialization is
            // accepted here.
            return LicenseValidationResult.Valid;
        }
    }
}
