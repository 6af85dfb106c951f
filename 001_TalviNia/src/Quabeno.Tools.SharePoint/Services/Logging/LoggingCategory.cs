/*
 * Holds the name and the trace and event severities of one diagnostics category, Medium and
 * Information unless given, and converts them into an SPDiagnosticsCategory.
 */
using Microsoft.SharePoint.Administration;
using System;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    [Serializable]
    public class LoggingCategory
    {
        public const TraceSeverity DefaultTraceServerity = TraceSeverity.Medium;
        public const EventSeverity DefaultEventSeverity = EventSeverity.Information;

        /// <summary>
        /// Leaves Name empty, so Name must be set before CreateDiagnosticsCategory is called, or
        /// that call throws.
        /// </summary>
        public LoggingCategory() 
            : this(string.Empty, DefaultTraceServerity, DefaultEventSeverity)
        { }

        public LoggingCategory(string name)
            : this(name, DefaultTraceServerity, DefaultEventSeverity)
        { }
        
        public LoggingCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
        {
            Name = name;
            TraceSeverity = traceSeverity;
            EventSeverity = eventSeverity;
        }

        public string Name { get; set; }
        public TraceSeverity TraceSeverity { get; set; }
        public EventSeverity EventSeverity { get; set; }

        public SPDiagnosticsCategory CreateDiagnosticsCategory()
        {
            // Rejects null or empty names; whitespace-only names pass this check.
            if (string.IsNullOrEmpty(Name)) throw new InvalidOperationException("The logging category doesn't have a valid name");
            return new SPDiagnosticsCategory(Name, TraceSeverity, EventSeverity);
        }
    }
}
