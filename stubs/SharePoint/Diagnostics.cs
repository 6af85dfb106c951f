// Stand-in for SharePoint Server 2013 (ULS diagnostics): traces are appended to a log file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity { None = 0, Unexpected = 10, Monitorable = 15, High = 20, Medium = 50, Verbose = 100, VerboseEx = 200 }
    public enum EventSeverity { None = 0, ErrorCritical = 1, Error = 40, Warning = 50, Information = 80, Verbose = 100 }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
        {
            Name = name; TraceSeverity = traceSeverity; EventSeverity = eventSeverity;
        }
        public string Name { get; private set; }
        public TraceSeverity TraceSeverity { get; set; }
        public EventSeverity EventSeverity { get; set; }
        public SPDiagnosticsArea Area { get; internal set; }
    }
    public class SPDiagnosticsCategoryCollection : List<SPDiagnosticsCategory>
    {
        public SPDiagnosticsCategory this[string name] { get { return this.FirstOrDefault(c => c.Name == name); } }
    }
    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            Categories = new SPDiagnosticsCategoryCollection();
            foreach (var c in categories) { c.Area = this; Categories.Add(c); }
        }
        public string Name { get; private set; }
        public SPDiagnosticsCategoryCollection Categories { get; private set; }
    }
    public class SPDiagnosticsAreaCollection : List<SPDiagnosticsArea>
    {
        public SPDiagnosticsArea this[string name] { get { return this.FirstOrDefault(a => a.Name == name); } }
    }

    /// <summary>Writes traces to the file named by the SPLogFile environment variable, else spstandin.log in the temp folder.</summary>
    public abstract class SPDiagnosticsServiceBase : SPService
    {
        private static readonly object sync = new object();
        protected SPDiagnosticsServiceBase() { }
        protected SPDiagnosticsServiceBase(string name, SPFarm farm) : base(name, farm) { }
        public SPDiagnosticsAreaCollection Areas
        {
            get { var areas = new SPDiagnosticsAreaCollection(); areas.AddRange(ProvideAreas() ?? Enumerable.Empty<SPDiagnosticsArea>()); return areas; }
        }
        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas() { return Enumerable.Empty<SPDiagnosticsArea>(); }
        public static T GetLocal<T>() where T : SPDiagnosticsServiceBase { return SPFarm.Local.Services.GetValue<T>(); }
        public override void Update() { if (!SPFarm.Local.Services.Contains(this)) SPFarm.Local.Services.Add(this); }
        public override void Delete() { SPFarm.Local.Services.Remove(this); }
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string area = category != null && category.Area != null ? category.Area.Name : "";
            string line = string.Format("{0:o}\t{1}\t{2}\t{3}\t{4}\t{5}", DateTime.Now, id, area, category != null ? category.Name : "", severity,
                data != null && data.Length > 0 ? string.Format(output, data) : output);
            lock (sync) File.AppendAllText(LogFile, line.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine);
        }
        public void WriteEvent(ushort id, SPDiagnosticsCategory category, EventSeverity severity, string output, params object[] data)
        {
            // Events go only to the trace file at High severity and their event severity is
            // dropped, whereas SharePoint also writes them to the Windows event log.
            WriteTrace(id, category, TraceSeverity.High, output, data);
        }
        public static string LogFile
        {
            get { return Environment.GetEnvironmentVariable("SPLogFile") ?? Path.Combine(Path.GetTempPath(), "spstandin.log"); }
        }
    }
    public sealed class SPDiagnosticsService : SPDiagnosticsServiceBase
    {
        private static readonly SPDiagnosticsService local = new SPDiagnosticsService();
        public static SPDiagnosticsService Local { get { return local; } }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    using Microsoft.SharePoint.Administration;

    /// <summary>Traces the time spent in a scope.</summary>
    public sealed class SPMonitoredScope : IDisposable
    {
        private readonly DateTime start = DateTime.Now;
        private readonly string name;
        public SPMonitoredScope(string name) : this(name, TraceSeverity.Verbose) { }
        /// <summary>
        /// The severity is ignored and Dispose does nothing, so no timing is ever traced, unlike
        /// SharePoint, which logs the scope's duration to ULS.
        /// </summary>
        public SPMonitoredScope(string name, TraceSeverity severity) { this.name = name; }
        public void Dispose() { }
    }
}
