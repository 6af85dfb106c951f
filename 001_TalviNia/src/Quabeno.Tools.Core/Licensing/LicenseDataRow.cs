namespace Quabeno.Tools.Core.Licensing
{
    /// <summary>
    /// Supplies a class that contains the key/value-pair of a license data row.
    /// </summary>
    public class LicenseDataRow
    {
        /// <summary>
        /// Initializes a new instance of <see cref="LicenseDataRow"/>.
        /// </summary>
        /// <param name="key">Key of the license row.</param>
        /// <param name="value">Value of the license row.</param>
        internal LicenseDataRow( string key, string value )
        {
            // Rows cannot change after construction. Values coming through LicenseBuilder or
            // LicenseData are never null.
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Gets the key of the license data row.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Gets the value of the license data row.
        /// </summary>
        public string Value { get; private set; }
    }
}
