using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Performs provisioning action inside a list for a content type added to said list - facilitates addition and use of a content type at list level.
    /// </summary>
    internal class ListContentTypeProvisioning : Provisioning
    {
        private SPList list;
        private string siteCtypeId;
        private string listUrl;

        /// <summary>
        /// Constructs an instance of the current type of <see cref="ListContentTypeProvisioning" />
        /// </summary>
        /// <param name="type">Provisioning type (i.e. create or ensure).</param>
        /// <param name="listUrl">URL of a list - consumer plays responsibility to properly configure URL to point to a SP list given current context.</param>
        /// <param name="siteCtypeId">Site-level content type id to copy to list as part of provisioning.</param>
        public ListContentTypeProvisioning(ProvisioningType type, string listUrl, string siteCtypeId)
        {
            this.Type = type;
            this.listUrl = listUrl;
            this.siteCtypeId = siteCtypeId;
        }

        /// <summary>
        /// Content type manipulated as part of provisioning implementation.
        /// </summary>
        public SPContentType ContentType { get; private set; }

        /// <summary>
        /// Peforms provisioning action bast on <see cref="ProvisioningType" />.
        /// </summary>
        public override void Provision()
        {
            this.list = Util.FindListByUrl(this.Plan.Web, this.listUrl);
            switch (this.Type)
            {
                case ProvisioningType.Create:
                    AddContentType();
                    break;

                case ProvisioningType.Ensure:
                    EnsureContentType();
                    break;
            }
        }

        /// <summary>
        /// Attempts to find the site content type and copy it to the list.
        /// </summary>
        private void AddContentType()
        {
            SPContentType siteType = Util.GetContentType(this.Plan.Web.ContentTypes, new SPContentTypeId(this.siteCtypeId));
            this.ContentType = this.list.ContentTypes.Add(siteType);
        }

        /// <summary>
        /// Ensures that a content type exists at list level. If the content type does not exist explicitly calls <see cref="AddContentType()" />.
        /// </summary>
        private void EnsureContentType()
        {
            SPContentType listType = Util.GetChildContentType(list, new SPContentTypeId(this.siteCtypeId));
            if (listType == null)
            {
                AddContentType();
            }
            else
            {
                this.ContentType = listType;
            }
        }
    }
}
