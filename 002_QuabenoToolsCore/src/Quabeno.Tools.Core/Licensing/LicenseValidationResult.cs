/*
 * Pairs a LicenseValidationCode value with a message; Valid is a ready-made success result.
 */
namespace Quabeno.Tools.Core.Licensing
{
    public struct LicenseValidationResult
    {
        public readonly long Code;
        public readonly string Message;

        public static readonly LicenseValidationResult Valid;

        static LicenseValidationResult()
        {
            Valid = new LicenseValidationResult(LicenseValidationCode.Valid);
        }

        public LicenseValidationResult(long code)
            : this(code, string.Empty)
        {
        }

        public LicenseValidationResult(long code, string message)
        {
            this.Code = code;
            // Null maps to empty here, but default(LicenseValidationResult) skips constructors,
            // leaving Code 0 and Message null.
            this.Message = message ?? string.Empty;
        }
    }
}
