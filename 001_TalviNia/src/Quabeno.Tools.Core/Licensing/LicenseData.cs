using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Quabeno.Tools.Core.Licensing
{
    /// <summary>
    /// Supplies a class to handle license data stored in XML format.
    /// </summary>
    public class LicenseData
    {
        /// <summary>
        /// Initializes a new instance of <see cref="LicenseData"/>.
        /// </summary>
        /// <param name="licenseData">License data in XML format.</param>
        internal LicenseData( string licenseData )
        {
            if ( licenseData == null )
            {
                throw new ArgumentNullException( "licenseData" );
            }

            var document = new XmlDocument();
            // With no resolver, loading the license text does not fetch external entities or DTDs.
            document.XmlResolver = null;
            document.LoadXml( licenseData );

            var schemaVersionNode = document.SelectSingleNode( "License/SchemaVersion" );
            // A missing SchemaVersion element makes this throw, and GetLicense reports that as a
            // deserialization failure.
            SchemaVersion = schemaVersionNode.InnerText;

            Rows = new List<LicenseDataRow>();

            foreach ( XmlNode node in document.SelectNodes( "License/Rows/LicenseDataRow" ) )
            {
                // A row without a Key attribute or without any child node also throws here.
                var key = node.Attributes[ "Key" ].InnerText;
                var value = node.FirstChild.InnerText ?? string.Empty;

                Rows.Add( new LicenseDataRow( key, value ) );
            }
        }

        /// <summary>
        /// Gets the license schema version number.
        /// </summary>
        public string SchemaVersion { get; private set; }

        /// <summary>
        /// Gets the license data rows.
        /// </summary>
        public List<LicenseDataRow> Rows { get; private set; }

        /// <summary>
        /// Gets the value of the license data row with the supplied key.
        /// </summary>
        /// <param name="key">Key of the license data row.</param>
        /// <returns>Value of the license data row with the supplied key or null.</returns>
        public string this[ string key ]
        {
            get
            {
                if ( Rows == null )
                {
                    throw new InvalidOperationException( "LicenseDataRow collection is null" );
                }

                // Keys match case-sensitively and the first of duplicate keys wins. A missing key
                // yields null rather than an exception.
                var row = Rows.FirstOrDefault( r => r.Key == key );

                if ( row == null )
                {
                    return null;
                }

                return row.Value;
            }
        }
    }
}
