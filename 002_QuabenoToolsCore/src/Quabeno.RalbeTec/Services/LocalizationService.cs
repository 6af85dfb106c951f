/*
 * Gives the shared localization base this product's logging service and resource file name, and
 * exposes a lazily created instance plus a public GetString that forwards to the base lookup.
 */
using Quabeno.Tools.SharePoint.Services.Localization;
using Quabeno.Tools.SharePoint.Services.Logging;

namespace Quabeno.RalbeTec.Services
{
    public class LocalizationService : LocalizationServiceBase
    {
        private static LocalizationService instance;

        /// <summary>
        /// The new modifier hides the base Instance member. The first call creates one
        /// LocalizationService, and later calls reuse it.
        /// </summary>
        public new static LocalizationService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LocalizationService();
                }
                return instance;
            }
        }

        public override LoggingServiceBase LoggingServiceInstance
        {
            get
            {
                return LoggingService.Instance;
            }
        }

        public override string ResourceFile
        {
            get { return "Quabeno.RalbeTec"; }
        }

        public string GetString(string resourceKey)
        {
            return base.GetLocalizedString(resourceKey);
        }
    }
}
