/*
 * Provides one lazily created logger whose base class receives this type's full name. Its
 * configuration declares the single logging area and category the project writes under.
 */
using Microsoft.SharePoint.Administration;
using Quabeno.Tools.SharePoint.Services.Logging;

namespace Quabeno.TalviNia.Services
{
    public class LoggingService : LoggingServiceBase
    {
        private static LoggingService instance;

        /// <summary>
        /// Private, so the Instance property is the only way to obtain this logger.
        /// </summary>
        private LoggingService()
              : base(typeof(LoggingService).FullName)
        {
        }

        public static LoggingService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LoggingService();
                }
                return instance;
            }
        }

        #region Override Methods & Properties

        public override LoggingConfiguration Configuration
        {
            get
            {
                // A new configuration object is built on each read of the property. It holds one
                // area with a single category at Medium trace severity and Information event
                // severity.
                LoggingArea[] areas = new LoggingArea[]
                {
                    new LoggingArea("Quabeno", new LoggingCategory[]
                    {
                        new LoggingCategory("TalviNia", TraceSeverity.Medium, EventSeverity.Information)
                    })
                };

                return new LoggingConfiguration(areas);

            }
        }

        #endregion
    }
}
