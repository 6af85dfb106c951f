using System;
using System.Threading;
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Represents SPContentType provisioning action.
    /// </summary>
    internal class SiteContentTypeProvisioning : Provisioning
    {
        public SiteContentTypeProvisioning(ProvisioningType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// ID must be a valid content type id string, because it is parsed with SPContentTypeId in
        /// both Ensure and Create.
        /// </summary>
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }

        /// <summary>
        /// Content type to be provisioned.
        /// This property is valid only after Provision was called.
        /// </summary>
        public SPContentType ContentType { get; private set; }

        /// <summary>
        /// Starts the provisioning process.
        /// </summary>
        public override void Provision()
        {
            // Only Create and Ensure do anything; any other type leaves ContentType null.
            switch (this.Type)
            {
                case ProvisioningType.Create:
                    this.CreateContentType();
                    break;
                case ProvisioningType.Ensure:
                    this.EnsureContentType();
                    break;
            }
        }

        /// <summary>
        /// Ensures the content type.
        /// </summary>
        private void EnsureContentType()
        {
            // Only an exact id match counts; an existing content type keeps its own Name,
            // Description and Group.
            SPContentType ct = Util.GetContentType(this.Plan.Web.ContentTypes, new SPContentTypeId(this.ID));
            if (ct == null)
            {
                // create it
                this.CreateContentType();
            }
            else
            {
                this.ContentType = ct;
            }
        }

        /// <summary>
        /// Creates the content type.
        /// </summary>
        private void CreateContentType()
        {
            // Captured before the try block, so the finally block restores it even when Add
            // throws.
            var prevUICulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // set the thread UI culture to web's, such that the content type has values in the culture
                Thread.CurrentThread.CurrentUICulture = this.Plan.Web.UICulture;

                var contentTypeID = new SPContentTypeId(this.ID);
                var contentTypes = this.Plan.Web.ContentTypes;
                var spContentType = new SPContentType(contentTypeID, contentTypes, this.Name);

                // Empty group or description values leave SharePoint's defaults in place instead
                // of setting empty strings.
                if (!string.IsNullOrEmpty(this.Group))
                {
                    spContentType.Group = this.Group;
                }

                if (!string.IsNullOrEmpty(this.Description))
                {
                    spContentType.Description = this.Description;
                }

                // The instance returned by Add is kept, not the local object that was built.
                this.ContentType = contentTypes.Add(spContentType);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = prevUICulture;
            }
        }
    }
}
