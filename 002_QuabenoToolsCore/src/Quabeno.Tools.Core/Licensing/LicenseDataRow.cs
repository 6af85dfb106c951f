/*
 * Holds one immutable license key/value pair. The internal constructor limits creation to this
 * assembly, where LicenseBuilder and LicenseData create rows.
 */
namespace Quabeno.Tools.Core.Licensing
{
    public class LicenseDataRow
    {
        #region CONSTRUCTORS

        internal LicenseDataRow(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        #endregion

        #region PROPERTIES

        public string Key { get; private set; }
        public string Value { get; private set; }

        #endregion
    }
}
