/*
 * Supplies the product's logging service, product Guid and version to the shared licensing base
 * class, which performs the actual license handling.
 */
using Quabeno.Tools.SharePoint.Services.Licensing;
using Quabeno.Tools.SharePoint.Services.Logging;
using System;

namespace Quabeno.TalviNia.Services
{
    /// <summary>
    /// Service for accessing, checking and using licensing system
    /// </summary>
    public class LicenseService : LicenseServiceBase
    {
        public override LoggingServiceBase LoggingServiceInstance => LoggingService.Instance;

        public override Guid ProductId => Constants.ProductId;

        public override Quabeno.Tools.Core.VersionNumber ProductVersion => Constants.ProductVersion;
    }
}
