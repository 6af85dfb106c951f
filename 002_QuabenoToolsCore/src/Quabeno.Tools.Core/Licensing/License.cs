/*
 * Carries a license's validation outcome and schema version. A new instance starts as NotValidated
 * with an empty message, and IsValid depends on ValidationCode alone.
 */
using Quabeno.Tools.Core.Extensions;

namespace Quabeno.Tools.Core.Licensing
{
    public class License
    {
        #region Constructors

        public License()
        {
            this.ValidationCode = LicenseValidationCode.NotValidated;
            this.ValidationMessage = string.Empty;
        }

        #endregion

        #region Public Properties

        public long ValidationCode { get; internal set; }
        public string ValidationMessage { get; internal set; }

        public bool IsValid
        {
            get
            {
                return this.ValidationCode == LicenseValidationCode.Valid;
            }
        }

        public VersionNumber SchemaVersion { get; protected set; }

        #endregion

        #region Internal Methods

        protected internal virtual void InitializeFromLicenseData(LicenseData licenseData)
        {
            if (licenseData == null)
            {
                throw new System.ArgumentNullException("licenseData");
            }

            // The null check comes first, so a derived override that calls the base method gets
            // the same guard before any field is read.
            this.SchemaVersion = new VersionNumber(licenseData.SchemaVersion);
        }

        #endregion
    }
}
