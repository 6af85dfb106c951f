/*
 * Collects key/value rows in memory, stores every typed value as text, and then turns the rows
 * into an XML license document that can optionally be signed. Callers create a builder with a
 * schema version and add rows through the typed Add methods. Every one of those methods funnels
 * into AddStringRow, which validates the key. Callers then call Build or BuildAndSign. The element
 * names written here are the ones LicenseData's XPath queries read back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Quabeno.Tools.Core.Extensions;

namespace Quabeno.Tools.Core.Licensing
{
    internal class LicenseBuilder
    {
        #region CONTRUCTORS

        public LicenseBuilder(VersionNumber schemaVersion)
        {
            this.SchemaVersion = schemaVersion;
            this.Rows = new List<LicenseDataRow>();
        }

        #endregion

        #region PROPERTIES

        public VersionNumber SchemaVersion { get; private set; }
        public List<LicenseDataRow> Rows { get; private set; }

        #endregion

        #region METHODS

        public void AddStringRow(string key)
        {
            this.AddStringRow(key, string.Empty);
        }

        public void AddStringRow(string key, string value)
        {
            // A key that is null, empty or only whitespace is rejected. Duplicate keys are
            // accepted and kept in order, and LicenseData's indexer then returns the first match.
            // A null value is stored as an empty string.
            if (key == null || string.IsNullOrEmpty(key.Trim()))
            {
                throw new ArgumentNullException("key", "A license data row has to contain a valid key");
            }

            this.Rows.Add(new LicenseDataRow(key, value ?? string.Empty));
        }

        public void AddDateTimeRow(string key)
        {
            // Without a value the row holds DateTime.MaxValue; the integer overload below likewise
            // falls back to int.MaxValue.
            this.AddDateTimeRow(key, DateTime.MaxValue);
        }

        public void AddDateTimeRow(string key, DateTime value)
        {
            // The 'u' pattern yyyy-MM-dd HH:mm:ssZ writes the value as given, with a trailing Z,
            // and does not convert it to UTC.
            this.AddStringRow(key, value.ToString("u"));
        }

        public void AddGuidRow(string key)
        {
            this.AddGuidRow(key, Guid.Empty);
        }

        public void AddGuidRow(string key, Guid value)
        {
            this.AddStringRow(key, value.ToString());
        }

        public void AddIntegerRow(string key)
        {
            this.AddIntegerRow(key, int.MaxValue);
        }

        public void AddIntegerRow(string key, int value)
        {
            this.AddStringRow(key, value.ToString());
        }

        public XmlDocument Build()
        {
            var document = new XmlDocument();
            var xmlDeclaration = document.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            document.AppendChild(xmlDeclaration);

            var rootElement = document.CreateElement("License");
            document.AppendChild(rootElement);

            rootElement.CreateAndAppendElement("SchemaVersion", this.SchemaVersion.ToString());

            var rowsElement = rootElement.CreateAndAppendElement("Rows");
            // Rows are read at call time, so rows added after Build are not in the returned
            // document.
            foreach (var row in this.Rows)
            {
                var currentElement = rowsElement.CreateAndAppendElement("LicenseDataRow");
                currentElement.SetAttribute("Key", row.Key);
                currentElement.CreateAndAppendElement("Value", row.Value);
            }

            return document;
        }

        /// <summary>
        /// Builds first, then signs that same document instance and returns it.
        /// </summary>
        public XmlDocument BuildAndSign(byte[] privateKey, string privateKeyPassword)
        {
            var document = this.Build();
            document.Sign(privateKey, privateKeyPassword);
            return document;
        }

        #endregion
    }
}
