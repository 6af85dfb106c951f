namespace Quabeno.Tools.Core.Licensing {
    using System;
    using System.IO;

    /// <summary>
    /// License manager, storing license as file on disk.
    /// </summary>
    internal class FileLicenseManager<T> : LicenseManagerBase<T> where T : License, new() {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileLicenseManager{T}"/> class.
        /// </summary>
        /// <param name="filePath">Path where the license should be located.</param>
        public FileLicenseManager(string filePath) {
            FilePath = filePath;
        }

        /// <summary>
        /// Gets the path where the license should be located.
        /// </summary>
        /// <value>
        /// The path where the license should be located.
        /// </value>
        public string FilePath { get; protected set; }

        protected override string LoadLicenseData() {
            // A null path or a missing file yields empty data instead of an exception. An empty
            // path also ends up here, because File.Exists returns false for it.
            if (FilePath == null || !File.Exists(FilePath))
                return string.Empty;

            return File.ReadAllText(FilePath);
        }
        
        protected override void SaveLicenseData(string licenseData) {
            if (string.IsNullOrEmpty(FilePath))
                throw new InvalidOperationException("FilePath may not be empty or null");

            // Any existing file is overwritten. Null data is written as an empty file.
            File.WriteAllText(FilePath, licenseData ?? string.Empty);
        }

        /// <summary>
        /// Every license is reported as valid; no checks are made here.
        /// </summary>
        protected override LicenseValidationResult ValidateLicense(T license) {
            return LicenseValidationResult.Valid;
        }
    }
}
