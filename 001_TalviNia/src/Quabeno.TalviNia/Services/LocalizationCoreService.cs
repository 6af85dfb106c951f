using Quabeno.Tools.SharePoint.Services.Localization;
using Quabeno.Tools.SharePoint.Services.Logging;

namespace Quabeno.TalviNia.Services
{
    /// <summary>
    /// Lazily created single instance that gives the shared localization base class this product's
    /// logging service and its "core" resource file.
    /// </summary>
    public class LocalizationCoreService : LocalizationServiceBase
    {
        /// <summary>
        /// Created on the first Instance access and reused afterwards.
        /// </summary>
        private static LocalizationCoreService instance;

        public static LocalizationCoreService Instance => instance ?? (instance = new LocalizationCoreService());

        public override LoggingServiceBase LoggingServiceInstance => LoggingService.Instance;

        public override string ResourceFile => "core";
    }
}
