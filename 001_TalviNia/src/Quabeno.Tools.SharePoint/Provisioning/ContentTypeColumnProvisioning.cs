using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Performs manipulation of a content type column.
    /// </summary>
    internal class ContentTypeColumnProvisioning : Provisioning
    {
        private SPContentType contentType;
        private string ctypeId;
        private SPContentTypeCollection ctypes;
        private string fieldName;
        private bool updateChildren;

        /// <summary>
        /// Constructs an instance of the current type of <see cref="ContentTypeColumnProvisioning" />.
        /// </summary>
        /// <param name="type">Provisioning type (i.e. create or ensure).</param>
        /// <param name="contentTypes">Content type collection our content type belongs to.</param>
        /// <param name="contentTypeId">Id of our content type.</param>
        /// <param name="fieldName">Field name.</param>
        /// <param name="updateChildren">Should child elements be updated.</param>
        public ContentTypeColumnProvisioning(ProvisioningType type, SPContentTypeCollection contentTypes, string contentTypeId, string fieldName, bool updateChildren = false)
        {
            this.Type = type;
            this.ctypes = contentTypes;
            this.ctypeId = contentTypeId;
            this.fieldName = fieldName;
            this.updateChildren = updateChildren;
        }

        public SPFieldLink FieldLink { get; private set; }

        /// <summary>
        /// Provisions a content type column based on the provisioning type.
        /// </summary>
        public override void Provision()
        {
            this.contentType = Util.GetContentType(this.ctypes, new SPContentTypeId(this.ctypeId));
            switch (this.Type)
            {
                case ProvisioningType.Create:
                    AddFieldLink();
                    break;

                case ProvisioningType.Ensure:
                    EnsureFieldLink();
                    break;
            }
        }

        /// <summary>
        /// Explicitly adds field link to our content type.
        /// </summary>
        private void AddFieldLink()
        {
            SPField field = null;

            if (this.contentType.ParentList != null)
            {
                field = this.contentType.ParentList.Fields.GetFieldByInternalName(this.fieldName);
            }
            else if (this.contentType.ParentWeb != null)
            {
                field = this.contentType.ParentWeb.Fields.GetFieldByInternalName(this.fieldName);
            }

            this.contentType.FieldLinks.Add(new SPFieldLink(field));
            this.contentType.Update(this.updateChildren);
            this.FieldLink = this.contentType.FieldLinks[this.fieldName];
        }

        /// <summary>
        /// Ensures a field link already exists otherwise calls <see cref="AddFieldLink()" />
        /// </summary>
        private void EnsureFieldLink()
        {
            if (this.contentType.Fields.ContainsFieldWithStaticName(this.fieldName))
            {
                this.FieldLink = this.contentType.FieldLinks[this.fieldName];
            }
            else
            {
                AddFieldLink();
            }
        }
    }
}
