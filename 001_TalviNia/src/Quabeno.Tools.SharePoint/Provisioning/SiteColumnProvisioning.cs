using System;
using System.Xml;
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Represents site column provisioning action.
    /// </summary>
    public class SiteColumnProvisioning : Provisioning
    {
        /// <summary>
        /// Set only by the SchemaXml setter, so SchemaXml must be assigned before any attribute
        /// access or Provision.
        /// </summary>
        private XmlDocument xmlDoc;

        public SiteColumnProvisioning(ProvisioningType type)
        {
            // Provision acts only on Create and Ensure; any other type does nothing.
            this.Type = type;
        }

        /// <summary>
        /// Field to be provisioned.
        /// This property is valid only after Provision was called.
        /// </summary>
        public SPField Field { get; private set; }

        /// <summary>
        /// Gets or sets the schema XML.
        /// </summary>
        /// <value>
        /// The schema XML.
        /// </value>
        public string SchemaXml
        {
            get
            {
                return this.xmlDoc.OuterXml;
            }
            set
            {
                // The document is replaced before parsing, so malformed XML throws and leaves an
                // empty document instead of the previous schema.
                this.xmlDoc = new XmlDocument();
                this.xmlDoc.LoadXml(value);
            }
        }

        /// <summary>
        /// Gets the attribute of the field.
        /// </summary>
        /// <param name="attrName">Name of the attribute.</param>
        /// <returns></returns>
        public string GetAttribute(string attrName)
        {
            // Returns an empty string when the root element lacks the attribute.
            return this.xmlDoc.DocumentElement.GetAttribute(attrName);
        }

        /// <summary>
        /// Sets the attribute of the field.
        /// </summary>
        /// <param name="attrName">Name of the attribute.</param>
        /// <param name="attrValue">The attribute value.</param>
        public void SetAttribute(string attrName, string attrValue)
        {
            // Changes only the in-memory schema; they take effect at the next CreateField.
            this.xmlDoc.DocumentElement.SetAttribute(attrName, attrValue);
        }

        /// <summary>
        /// See base class for description.
        /// </summary>
        public override void Provision()
        {
            SPWeb web = this.Plan.Web;
            switch (this.Type)
            {
                case ProvisioningType.Create:
                    this.CreateField(web);
                    break;
                case ProvisioningType.Ensure:
                    this.EnsureField(web);
                    break;
            }
        }

        /// <summary>
        /// Creates the field.
        /// </summary>
        /// <param name="web">The web.</param>
        private void CreateField(SPWeb web)
        {
            // AddFieldAsXml returns the internal name SharePoint assigned, which is used for the
            // lookup instead of the schema's Name.
            var addedFieldName = web.Fields.AddFieldAsXml(this.SchemaXml);
            SPField fld = web.Fields.GetFieldByInternalName(addedFieldName);
            fld.Update();
            this.Field = fld;
        }

        /// <summary>
        /// Ensures the field.
        /// </summary>
        /// <param name="web">The web.</param>
        private void EnsureField(SPWeb web)
        {
            // check weather it is present
            string fieldName = this.GetAttribute("Name");
            // An existing field is returned as it is and is not updated from this schema.
            if (web.Fields.ContainsFieldWithStaticName(fieldName))
            {
                this.Field = web.Fields.GetFieldByInternalName(fieldName);
            }
            else
            {
                this.CreateField(web);
            }
        }
    }
}
