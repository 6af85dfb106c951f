/*
 * Supplies the shared licensing base with this product's logging service, product ID and version,
 * and adds a check for the Advanced edition.
 */
using System;
using Quabeno.Tools.SharePoint.Services.Licensing;
using Quabeno.Tools.SharePoint.Services.Logging;

namespace Quabeno.RalbeTec.Services
{
    public class LicenseService : LicenseServiceBase
    {
        public override LoggingServiceBase LoggingServiceInstance
        {
            get
            {
                return LoggingService.Instance;
            }
        }

        public override Guid ProductId
        {
            get
            {
                return Constants.ProductId;
            }
        }

        public override Tools.Core.VersionNumber ProductVersion
        {
            get
            {
                return Constants.ProductVersion;
            }
        }

        /// <summary>
        /// Returns true only when a license is given, reports itself valid and carries the Advanced
        /// edition ID. A null license gives false.
        /// </summary>
        public bool IsValidAdvancedEdition(ProductLicense license)
        {
            return license != null && license.IsValid && license.ProductEditionId == Constants.ProductEditions.Advanced;
        }
    }
}
