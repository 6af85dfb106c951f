namespace Quabeno.Tools.Core.Licensing
{
    /// <summary>
    /// Contains the license validation result data.
    /// </summary>
    public struct LicenseValidationResult
    {
        #region Code Definitions

        /// <summary>
        /// Defines a license validation error/state code.
        /// </summary>
        public readonly long Code;

        /// <summary>
        /// Defines an internal license validation message.
        /// </summary>
        public readonly string Message;

        /// <summary>
        /// Initializes a new instance of <see cref="LicenseValidationResult"/>.
        /// </summary>
        /// <param name="code"></param>
        public LicenseValidationResult( long code )
            : this( code, string.Empty )
        {
        }

        /// Initializes a new instance of <see cref="LicenseValidationResult"/>.
        /// <param name="code"></param>
        /// <param name="message"></param>
        public LicenseValidationResult( long code, string message )
        {
            Code = code;
            // A null message becomes empty here. However, default(LicenseValidationResult) still
            // has a null Message and Code 0, which means NotValidated.
            Message = message ?? string.Empty;
        }

        #endregion

        #region Convention Fields

        /// <summary>
        /// Defines a valid licence entry
        /// </summary>
        /// <remarks>License code convention</remarks>
        public static readonly LicenseValidationResult Valid = new LicenseValidationResult( LicenseValidationCode.Valid );        
        #endregion
    }
}
