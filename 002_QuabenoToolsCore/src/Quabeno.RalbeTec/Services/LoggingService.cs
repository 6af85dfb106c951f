/*
 * Defines this product's logging service: one area with a single "General" category, built once in
 * the static constructor and returned by Configuration from every instance.
 */
using Quabeno.Tools.SharePoint.Services.Logging;
using Microsoft.SharePoint.Administration;

namespace Quabeno.RalbeTec.Services
{
    public class LoggingService : LoggingServiceBase
    {
        #region Constants

        public const string LoggingServiceName = "Quabeno.RalbeTec.Services.LoggingService";
        public const string Area = "Quabeno ls:linkPoint";

        public const string GeneralCategory = "General";

        #endregion

        #region Fields

        /// <summary>
        /// Static, so all instances share one configuration object.
        /// </summary>
        private static readonly LoggingConfiguration configuration;

        #endregion

        static LoggingService()
        {
            configuration =
                new LoggingConfiguration(
                    new[]
                    {
                        new LoggingArea(
                            Area,
                            new[] { new LoggingCategory(GeneralCategory) })
                    });
        }

        public LoggingService()
            : base(LoggingServiceName)
        {
        }

        /// <summary>
        /// Uses whatever GetLocal returns and falls back to a new instance when that result is null
        /// or GetLocal throws, so neither a null result nor an exception from GetLocal reaches the
        /// caller.
        /// </summary>
        public static LoggingService Instance
        {
            get
            {
                try
                {
                    return GetLocal<LoggingService>() ?? new LoggingService();
                }
                catch
                {
                    return new LoggingService();
                }
            }
        }

        public override LoggingConfiguration Configuration
        {
            get
            {
                return configuration;
            }
        }
    }
}
