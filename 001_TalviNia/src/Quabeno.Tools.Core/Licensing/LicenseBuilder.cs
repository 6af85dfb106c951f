using System;
using System.Collections.Generic;
using System.Xml;
using Quabeno.Tools.Core.Extensions;

namespace Quabeno.Tools.Core.Licensing
{
    /// <summary>
    /// Builds a license dataset.
    /// </summary>
    internal class LicenseBuilder
    {
        /// <summary>
        /// Initializes a new instance of <see cref="LicenseBuilder"/>.
        /// </summary>
        /// <param name="schemaVersion">License schema version</param>
        public LicenseBuilder( VersionNumber schemaVersion )
        {
            SchemaVersion = schemaVersion;
            // Rows keep insertion order and may hold duplicate keys. The LicenseData indexer
            // returns the first match.
            Rows = new List<LicenseDataRow>();
        }
        /// <summary>
        /// Gets the license schema version.
        /// </summary>
        /// <value>
        /// Version number of the license schema.
        /// </value>
        public VersionNumber SchemaVersion { get; private set; }

        /// <summary>
        /// Gets the license data rows.
        /// </summary>
        /// <value>
        /// Collection of <see cref="LicenseDataRow"/> objects.
        /// </value>
        public List<LicenseDataRow> Rows { get; private set; }

        /// <summary>
        /// Adds a string type row to the license dataset.
        /// </summary>
        /// <param name="key">The property name.</param>
        public void AddStringRow( string key )
        {
            AddStringRow( key, string.Empty );
        }

        /// <summary>
        /// Adds a string type row to the license dataset.
        /// </summary>
        /// <param name="key">The property name.</param>
        /// <param name="value">Value to assign.</param>
        public void AddStringRow( string key, string value )
        {
            // Whitespace-only keys are rejected too. A null value becomes empty so that every row
            // serializes a Value element.
            if ( key == null || string.IsNullOrEmpty( key.Trim() ) )
            {
                throw new ArgumentNullException( "key", "A license data row has to contain a valid key" );
            }

            Rows.Add( new LicenseDataRow( key, value ?? string.Empty ) );
        }

        /// <summary>
        /// Adds a date/time type row to the license dataset.
        /// </summary>
        /// <param name="key">The property name.</param>
        public void AddDateTimeRow( string key )
        {
            // Without a value the date defaults to DateTime.MaxValue.
            AddDateTimeRow( key, DateTime.MaxValue );
        }

        /// <summary>
        /// Adds a date/time type row to the license dataset.
        /// </summary>
        /// <param name="key">The property name.</param>
        /// <param name="value">Value to assign.</param>
        public void AddDateTimeRow( string key, DateTime value )
        {
            // The "u" pattern gives a fixed, culture-independent, sortable form ending in Z. The
            // value is not converted to UTC first.
            AddStringRow( key, value.ToString( "u" ) );
        }

        /// <summary>
        /// Adds a Guid type row to the license dataset.
        /// </summary>
        /// <param name="key">The property name.</param>
        public void AddGuidRow( string key )
        {
            AddGuidRow( key, Guid.Empty );
        }

        /// <summary>
        /// Adds a Guid type row to the license dataset.
        /// </summary>
        /// <param name="key">The property name.</param>
        /// <param name="value">Value to assign.</param>
        public void AddGuidRow( string key, Guid value )
        {
            AddStringRow( key, value.ToString() );
        }

        /// <summary>
        /// Adds a integer typed row to the license dataset.
        /// </summary>
        /// <param name="key">The property name.</param>
        public void AddIntegerRow( string key )
        {
            // Without a value the integer defaults to int.MaxValue, stored as 2147483647.
            AddIntegerRow( key, int.MaxValue );
        }

        /// <summary>
        /// Adds a integer typed row to the license dataset.
        /// </summary>
        /// <param name="key">The property name.</param>
        /// <param name="value">Value to assign.</param>
        public void AddIntegerRow( string key, int value )
        {
            AddStringRow( key, value.ToString() );
        }

        /// <summary>
        /// Builds the license as unsigned XML document.
        /// </summary>
        /// <returns>Unsigned license as XML document.</returns>
        public XmlDocument Build()
        {
            var licenseDocument = new XmlDocument();

            // An empty standalone argument leaves the standalone attribute out of the declaration.
            var xmlDeclaration = licenseDocument.CreateXmlDeclaration( "1.0", "UTF-8", string.Empty );
            licenseDocument.AppendChild( xmlDeclaration );

            var license = licenseDocument.CreateElement( "License" );
            licenseDocument.AppendChild( license );

            // Element names and nesting must match the paths LicenseData reads:
            // License/SchemaVersion, and License/Rows/LicenseDataRow with a Key attribute.
            license.CreateAndAppendElement( "SchemaVersion", SchemaVersion.ToString() );

            var rows = license.CreateAndAppendElement( "Rows" );
            foreach ( var row in Rows )
            {
                var licenseDataRow = rows.CreateAndAppendElement( "LicenseDataRow" );

                licenseDataRow.SetAttribute( "Key", row.Key );
                // Value must stay the first child of each row, since LicenseData reads it through
                // FirstChild.
                licenseDataRow.CreateAndAppendElement( "Value", row.Value );
            }

            return licenseDocument;
        }

        /// <summary>
        /// Builds and signs the license as XML document.
        /// </summary>
        /// <param name="privateKey">The private key for calculating the signature.</param>
        /// <param name="privateKeyPassword">The password of the private key.</param>
        /// <returns>Signed license as XML document.</returns>
        public XmlDocument BuildAndSign( byte[] privateKey, string privateKeyPassword )
        {
            var licenseDocument = Build();

            // The document is signed only after all rows are in place, because GetLicense checks
            // the signature over the stored document.
            licenseDocument.Sign( privateKey, privateKeyPassword );

            return licenseDocument;
        }
    }
}
