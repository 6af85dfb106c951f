/*
 * Supplies localized strings for the project by giving the base class a fixed resource file name
 * and a logger. One shared instance is created on the first read of Instance and returned on every
 * later read.
 */
using Quabeno.Tools.SharePoint.Services.Localization;
using Quabeno.Tools.SharePoint.Services.Logging;

namespace Quabeno.TalviNia.Services
{
    public class LocalizationService : LocalizationServiceBase
    {
        /// <summary>
        /// Private variable for Singleton-pattern.
        /// </summary>
        private static LocalizationService instance = null;

        /// <summary>
        /// Gets the instance of LocalizationService (Singleton).
        /// </summary>
        public static LocalizationService Instance
        {
            get
            {
                if (instance == null)
                    instance = new LocalizationService();

                return instance;
            }
        }

        public override LoggingServiceBase LoggingServiceInstance
        {
            // Localization messages go through the shared LoggingService instance rather than a
            // separate logger.
            get { return LoggingService.Instance; }
        }

        public override string ResourceFile
        {
            get { return "Quabeno.TalviNia"; }
        }
    }
}
