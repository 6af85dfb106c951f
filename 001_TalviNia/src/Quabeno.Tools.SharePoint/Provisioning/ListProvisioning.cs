using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Represents a list provisioning action.
    /// </summary>
    internal class ListProvisioning : Provisioning
    {
        public ListProvisioning(ProvisioningType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// List to be provisioned.
        /// This property is valid only after Provision was called.
        /// </summary>
        public SPList List { get; private set; }

        public string Description { get; set; }
        public string Title { get; set; }
        public string URL { get; set; }
        public SPListTemplateType TemplateType { get; set; }

        /// <summary>
        /// Starts the provisioning process.
        /// </summary>
        public override void Provision()
        {
            // Only Create and Ensure are handled; any other Type leaves List null.
            switch (Type)
            {
                case ProvisioningType.Create:
                    CreateList();
                    break;
                case ProvisioningType.Ensure:
                    EnsureList();
                    break;
            }
        }

        /// <summary>
        /// Creates the list.
        /// </summary>
        private void CreateList()
        {
            // Unset or invalid templates fall back to a generic list. The property itself is
            // overwritten, so later reads see GenericList.
            if (this.TemplateType == SPListTemplateType.NoListTemplate || this.TemplateType == SPListTemplateType.InvalidType)
            {
                this.TemplateType = SPListTemplateType.GenericList;
            }

            var listId = this.Plan.Web.Lists.Add(this.Title, this.Description, this.URL, string.Empty, (int)this.TemplateType, "100");
            this.List = this.Plan.Web.Lists[listId];
        }

        /// <summary>
        /// Ensures the list.
        /// </summary>
        private void EnsureList()
        {
            // An existing list is reused as it is; Title, Description and TemplateType are not
            // applied to it.
            var existingList = Util.FindListByUrl(this.Plan.Web, this.URL);
            if (existingList == null)
            {
                this.CreateList();
            }
            else
            {
                this.List = existingList;
            }
        }
    }
}
