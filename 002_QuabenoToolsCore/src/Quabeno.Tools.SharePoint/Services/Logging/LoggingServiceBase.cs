using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    /// <summary>
    /// Funktionalität für ein Protokollierungsdienst
    /// </summary>
    public abstract class LoggingServiceBase : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// Standard-TraceId
        /// </summary>
        public const uint DefaultTraceId = 0;

        /// <summary>
        /// Die zum Dienst gehörende Konfiguration
        /// </summary>
        public abstract LoggingConfiguration Configuration { get; }

        /// <summary>
        /// Erstellt eine neue Instanz des Dienstes
        /// </summary>
        public LoggingServiceBase()
            : base()
        {
        }

        /// <summary>
        /// Erstellt eine neue Instanz des Dienstes
        /// </summary>
        /// <param name="name">Name des Dienstes</param>
        public LoggingServiceBase(string name)
            : base(name, SPFarm.Local)
        {
        }

        /// <summary>
        /// Erstellt eine neue Instanz des Dienstes
        /// </summary>
        /// <param name="name">Name des Dienstes</param>
        /// <param name="farm">Farm, welche verwendet werden soll</param>
        public LoggingServiceBase(string name, SPFarm farm)
            : base(name, farm)
        { }

        /// <summary>
        /// Protokolliert eine unerwartete Nachricht
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        public void LogUnexpected(string message)
        {
            // Like the other single-argument wrappers, this drops the message when no default area
            // and default category are configured.
            this.Log(message, TraceSeverity.Unexpected);
        }

        /// <summary>
        /// Protokolliert eine unerwartete Nachricht mit expliziter Kategorie
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="categoryName">Die Kategorie der Nachricht</param>
        public void LogUnexpected(string message, string categoryName)
        {
            // Category-taking wrappers need only a default area; an unknown category still gets
            // written through the fallback trace.
            this.Log(message, categoryName, TraceSeverity.Unexpected);
        }

        /// <summary>
        /// Protokolliert eine überwachungsrelevante Nachricht
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        public void LogMonitorable(string message)
        {
            this.Log(message, TraceSeverity.Monitorable);
        }

        /// <summary>
        /// Protokolliert eine überwachungsrelevante Nachricht mit eigener Kategorie
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="categoryName">Die Kategorie der Nachricht</param>
        public void LogMonitorable(string message, string categoryName)
        {
            this.Log(message, categoryName, TraceSeverity.Monitorable);
        }

        /// <summary>
        /// Protokolliert eine hoch relevante Nachricht
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        public void LogHigh(string message)
        {
            this.Log(message, TraceSeverity.High);
        }

        /// <summary>
        /// Protokolliert eine hoch relevante Nachricht mit eigener Kategorie
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="categoryName">Die Kategorie der Nachricht</param>
        public void LogHigh(string message, string categoryName)
        {
            this.Log(message, categoryName, TraceSeverity.High);
        }

        /// <summary>
        /// Protokolliert eine mittel relevante Nachricht
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        public void LogMedium(string message)
        {
            this.Log(message, TraceSeverity.Medium);
        }

        /// <summary>
        /// Protokolliert eine mittel relevante Nachricht mit eigener Kategorie
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="categoryName">Die Kategorie der Nachricht</param>
        public void LogMedium(string message, string categoryName)
        {
            this.Log(message, categoryName, TraceSeverity.Medium);
        }

        /// <summary>
        /// Protokolliert eine ausführliche Nachricht
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        public void LogVerbose(string message)
        {
            this.Log(message, TraceSeverity.Verbose);
        }

        /// <summary>
        /// Protokolliert eine ausführliche Nachricht mit eigener Kategorie
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="categoryName">Die Kategorie der Nachricht</param>
        public void LogVerbose(string message, string categoryName)
        {
            this.Log(message, categoryName, TraceSeverity.Verbose);
        }

        /// <summary>
        /// Protokolliert eine zusätzlich ausführliche Nachricht
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        public void LogVerboseEx(string message)
        {
            this.Log(message, TraceSeverity.VerboseEx);
        }

        /// <summary>
        /// Protokolliert eine zusätzlich ausführliche Nachricht mit eigener Kategorie
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="categoryName">Die Kategorie der Nachricht</param>
        public void LogVerboseEx(string message, string categoryName)
        {
            this.Log(message, categoryName, TraceSeverity.VerboseEx);
        }

        /// <summary>
        /// Protokolliert eine Nachricht
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="traceSeverity">Wichtigkeit der Nachricht</param>
        public void Log(string message, TraceSeverity traceSeverity)
        {
            // Without a configuration, a default area or a default category, the message is
            // dropped silently; it does not reach the "Fallback" trace below.
            var area = this.Configuration?.DefaultArea;
            var category = area?.DefaultCategory;

            if (area != null && category != null)
            {
                this.Log(message, area.Name, category.Name, traceSeverity);
            }
        }

        /// <summary>
        /// Protokolliert eine Nachricht mit Kategorie im Standardbereich
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="categoryName">Die Kategorie der Nachricht</param>
        /// <param name="traceSeverity">Wichtigkeit der Nachricht</param>
        public void Log(string message, string categoryName, TraceSeverity traceSeverity)
        {
            // No default area means nothing is logged. An unknown category name is handled by the
            // four-argument overload, which falls back to basic logging.
            var area = this.Configuration?.DefaultArea;
            if (area != null)
            {
                this.Log(message, area.Name, categoryName, traceSeverity);
            }
        }

        /// <summary>
        /// Protokolliert eine Nachricht mit expliziter Kategorie im angegebenen Bereich
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="areaName">Bereich des Protokolls</param>
        /// <param name="categoryName">Kategorie der Nachricht</param>
        /// <param name="traceSeverity">Wichtigkeit der Nachricht</param>
        public void Log(string message, string areaName, string categoryName, TraceSeverity traceSeverity)
        {
            SPDiagnosticsArea area = null;

            SPDiagnosticsCategory category = null;

            try
            {
                // Any exception from either lookup is traced under a "Logging" category and leaves
                // category null. The message itself is still written below, so a bad name never
                // loses it or throws to the caller.
                area = this.Areas[areaName];

                // The lookups are nested so an unknown category is reported separately from an
                // unknown area. The outer catch also covers a null area.
                try
                {
                    category = area.Categories[categoryName];
                }
                catch (Exception ex)
                {
                    SPDiagnosticsService.Local.WriteTrace(
                        DefaultTraceId, 
                        new SPDiagnosticsCategory(
                            "Logging", 
                            TraceSeverity.Medium, 
                            EventSeverity.Error),
                        TraceSeverity.Unexpected, 
                        $"Logging category '{categoryName}' not found - fallback to basic logging: {ex.ToString()}");
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(
                    DefaultTraceId,
                    new SPDiagnosticsCategory(
                        "Logging", 
                        TraceSeverity.Medium, 
                        EventSeverity.Error),
                    TraceSeverity.Unexpected, 
                    $"Logging area '{areaName}' not found - fallback to basic logging: {ex.ToString()}");
            }

            // Category is null here whenever either lookup failed. The message then goes to
            // SPDiagnosticsService.Local under a "Fallback" category with the caller's severity.
            if (category != null)
            {
                this.Log(message, category, traceSeverity);
            }
            else
            {
                SPDiagnosticsService.Local.WriteTrace(
                    DefaultTraceId,
                    new SPDiagnosticsCategory(
                        "Fallback", 
                        TraceSeverity.Medium, 
                        EventSeverity.Error), 
                    traceSeverity, 
                    message);
            }
        }

        /// <summary>
        /// Protokolliert eine Nachricht mit expliziter Kategorie im angegebenen Bereich
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        /// <param name="category">Die Kategorie der Nachricht</param>
        /// <param name="traceSeverity">Wichtigkeit der Nachricht</param>
        public void Log(string message, SPDiagnosticsCategory category, TraceSeverity traceSeverity)
        {
            try
            {
                // This writes through this service's own registered areas first.
                this.WriteTrace(DefaultTraceId, category, traceSeverity, message);
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(
                    DefaultTraceId,
                    new SPDiagnosticsCategory(
                        "Logging", 
                        TraceSeverity.Medium, 
                        EventSeverity.Error),
                    TraceSeverity.Unexpected,
                    $"Failed to log by using tools logging service - fallback to basic logging: {ex}");
                // This retries with the same category on the local diagnostics service. An
                // exception thrown here is not caught and reaches the caller.
                SPDiagnosticsService.Local.WriteTrace(DefaultTraceId, category, traceSeverity, message);
            }
        }

        /// <summary>
        /// Returns the collection of diagnostic areas consumed by this SPDiagnosticsServiceBase
        /// object (NOT the diagnostic areas provided by this service)
        /// </summary>
        /// <returns>The collection of diagnostic areas consumed by this SPDiagnosticsServiceBase
        /// object (NOT the diagnostic areas provided by this service)</returns>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            // A null configuration yields no areas instead of an exception when the base class
            // asks for them.
            return this.Configuration != null
                ? this.Configuration.CreateDiagnosticsAreas()
                : new List<SPDiagnosticsArea>();
        }
    }
}
