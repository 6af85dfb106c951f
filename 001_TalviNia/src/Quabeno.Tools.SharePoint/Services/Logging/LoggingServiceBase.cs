/*
 * A SharePoint diagnostics service that writes messages to the trace log, using areas and
 * categories from a LoggingConfiguration supplied by a subclass. Severity helpers such as LogHigh
 * call Log overloads that fill in the default area and category from the configuration and resolve
 * them to registered SPDiagnosticsCategory objects. The message is then echoed to the debugger
 * trace and the console when enabled, and written with WriteTrace. If resolving or writing fails,
 * FallbackLog writes through SPDiagnosticsService.Local and swallows its own errors, so those
 * failures are not passed to the caller. ProvideAreas gives SharePoint the areas from the same
 * configuration.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    public abstract class LoggingServiceBase : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// Event id passed to every WriteTrace call in this class.
        /// </summary>
        public const uint DefaultTraceId = 0;

        private bool showConsoleOutput = false;

        public LoggingServiceBase() { }

        public LoggingServiceBase(string name)
            : base(name, SPFarm.Local)
        { }

        public LoggingServiceBase(string name, SPFarm farm)
            : base(name, farm)
        { }

        /// <summary>
        /// Shows logging output in output console.
        /// </summary>
        public bool ShowConsoleOutput
        {
            get { return showConsoleOutput; }
            set { showConsoleOutput = value; }
        }

        /// <summary>
        /// Shows LogVerbose() messages in console. If this property is false, these messages will only be logged, not written to output console. LogVerboseEx() messages are only logged.
        /// </summary>
        public bool ShowVerbose { get; set; }

        public void LogUnexpected(string message)
        {
            Log(message, TraceSeverity.Unexpected);
        }
        public void LogUnexpected(string message, string categoryName)
        {
            Log(message, categoryName, TraceSeverity.Unexpected);
        }

        public void LogMonitorable(string message)
        {
            Log(message, TraceSeverity.Monitorable);
        }
        public void LogMonitorable(string message, string categoryName)
        {
            Log(message, categoryName, TraceSeverity.Monitorable);
        }

        public void LogHigh(string message)
        {
            Log(message, TraceSeverity.High);
        }
        public void LogHigh(string message, string categoryName)
        {
            Log(message, categoryName, TraceSeverity.High);
        }

        public void LogMedium(string message)
        {
            Log(message, TraceSeverity.Medium);
        }
        public void LogMedium(string message, string categoryName)
        {
            Log(message, categoryName, TraceSeverity.Medium);
        }
        
        public void LogVerbose(string message)
        {
            Log(message, TraceSeverity.Verbose);
        }
        public void LogVerbose(string message, string categoryName)
        {
            Log(message, categoryName, TraceSeverity.Verbose);
        }
        
        public void LogVerboseEx(string message)
        {
            Log(message, TraceSeverity.VerboseEx);
        }
        public void LogVerboseEx(string message, string categoryName)
        {
            Log(message, categoryName, TraceSeverity.VerboseEx);
        }

        public void Log(string message, TraceSeverity traceSeverity)
        {
            // Without a configured default area and default category, the message is dropped
            // silently, with no fallback.
            var loggingArea = Configuration?.DefaultArea;
            var loggingCategory = loggingArea?.DefaultCategory;
            if (loggingArea != null && loggingCategory != null) Log(message, loggingArea.Name, loggingCategory.Name, traceSeverity);
        }

        public void Log(string message, string categoryName, TraceSeverity traceSeverity)
        {
            // categoryName is not checked here; an unknown name fails the lookup in the
            // four-argument overload and goes to the fallback.
            var loggingArea = Configuration?.DefaultArea;
            if (loggingArea != null) Log(message, loggingArea.Name, categoryName, traceSeverity);
        }

        public void Log(string message, string areaName, string categoryName, TraceSeverity traceSeverity)
        {
            SPDiagnosticsCategory spCategory = null;

            try
            {
                // Looks up the registered category by area and category name. An exception here
                // sends the message to FallbackLog with a new category named categoryName at
                // Information event severity.
                spCategory = Areas[areaName].Categories[categoryName];
                this.Log(message, spCategory, traceSeverity);
            }
            catch (Exception ex)
            {
                FallbackLog(ex.ToString(), message, new SPDiagnosticsCategory(categoryName, traceSeverity, EventSeverity.Information), traceSeverity);
            }
        }

        public void Log(string message, SPDiagnosticsCategory category, TraceSeverity traceSeverity)
        {
            try
            {
                // Echo line: ISO 8601 local timestamp, category, severity and message, separated
                // by tabs, with a null message shown as empty.
                string verboseOutput = string.Format("{0}\t{1}\t{2}\t{3}", DateTime.Now.ToString("o"), category.ToString(), traceSeverity.ToString(), message ?? string.Empty);

                // Verbose lines are echoed only when ShowVerbose is set, and VerboseEx lines never
                // are; every severity still reaches WriteTrace below.
                if (this.ShowVerbose || traceSeverity != TraceSeverity.Verbose)
                {
                    if (traceSeverity != TraceSeverity.VerboseEx)
                    {
                        // Echoes go to trace listeners only while a debugger is attached, and to
                        // the console only when ShowConsoleOutput is set.
                        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Trace.WriteLine(verboseOutput);

                        if (this.ShowConsoleOutput) Console.WriteLine(verboseOutput);
                    }
                }
            }
            catch { }
            
            try
            {
                // Runs after the echo block, whose errors are swallowed, so a failed echo never
                // stops the trace write.
                this.WriteTrace(DefaultTraceId, category, traceSeverity, message);
            }
            catch (Exception ex)
            {
                FallbackLog(ex.ToString(), message, category, traceSeverity);
            } 
        }
        
        /// <summary>
        /// With no configuration, SharePoint is given an empty area list.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            if (Configuration != null) return Configuration.CreateDiagnosticsAreas();
            return new List<SPDiagnosticsArea>();
        }

        /// <summary>
        /// Last-resort path: writes the failure cause under a fixed category at Unexpected
        /// severity, then retries the original message through the farm's local diagnostics service
        /// with the given category.
        /// </summary>
        private void FallbackLog(string fallbackCause, string message, SPDiagnosticsCategory category, TraceSeverity traceSeverity)
        {
            try
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Trace.WriteLine("Failed to log by using Quabeno tools logging service - fallback to basic logging:" + fallbackCause);
            }
            catch { }
            
            try
            {
                // Each write depends on its own emptiness check, so an empty message gives only
                // the cause entry. Both writes share one try, so if the first throws, the message
                // is not written.
                if (!string.IsNullOrEmpty(fallbackCause)) SPDiagnosticsService.Local.WriteTrace(DefaultTraceId, new SPDiagnosticsCategory("Quabeno Logging", TraceSeverity.High, EventSeverity.Information), TraceSeverity.Unexpected, "Failed to log by using Quabeno tools logging service - fallback to basic logging: " + fallbackCause);
                if (!string.IsNullOrEmpty(message)) SPDiagnosticsService.Local.WriteTrace(DefaultTraceId, category, traceSeverity, message);
            } 
            catch { }
        }

        public abstract LoggingConfiguration Configuration { get; }
    }
}
