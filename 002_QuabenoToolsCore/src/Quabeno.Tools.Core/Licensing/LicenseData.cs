/*
 * Parses a license XML string into a schema version string and an ordered list of key/value rows,
 * and offers lookup by key. It reads the same License/SchemaVersion and
 * License/Rows/LicenseDataRow layout that LicenseBuilder writes. The constructor is internal, so
 * only this assembly can create instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Quabeno.Tools.Core.Licensing
{
    public class LicenseData
    {
        #region CONSTRUCTORS

        internal LicenseData(string licenseData)
        {
            if (licenseData == null)
            {
                throw new ArgumentNullException("licenseData");
            }

            var licenseDataDocument = new XmlDocument();
            // Malformed XML makes LoadXml throw an XmlException, so no partly filled object is
            // returned.
            licenseDataDocument.LoadXml(licenseData);

            // Read schema version
            var schemaVersionNode = licenseDataDocument.SelectSingleNode("License/SchemaVersion");
            this.SchemaVersion = schemaVersionNode.InnerText;

            // Read license data rows
            this.Rows = new List<LicenseDataRow>();

            var rowsNodeList = licenseDataDocument.SelectNodes("License/Rows/LicenseDataRow");

            // Each row takes its Key attribute and the text of its first child, which
            // LicenseBuilder writes as the Value element.
            foreach (XmlNode rowNode in rowsNodeList)
            {
                // Read key attribute
                var key = rowNode.Attributes["Key"].InnerText;

                // Read the value from the first child node
                var value = rowNode.FirstChild.InnerText ?? string.Empty;

                this.Rows.Add(new LicenseDataRow(key, value));
            }
        }

        #endregion

        #region PROPERTIES

        public string SchemaVersion { get; private set; }
        public List<LicenseDataRow> Rows { get; private set; }

        public string this[string key]
        {
            get
            {
                if (this.Rows != null)
                {
                    // Keys match by ordinal, case-sensitive equality. With duplicate keys the
                    // first row wins, and an unknown key yields null.
                    var foundRow = this.Rows.FirstOrDefault(r => r.Key == key);
                    return foundRow == null ? null : foundRow.Value;
                }

                throw new InvalidOperationException("LicenseDataRow collection is null");
            }
        }
        #endregion
    }
}
