// Stand-in for SharePoint Server 2013 (features): definitions are read from the parts' Feature.xml files; activating one
// at its scope calls its receiver, deactivating too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPFeatureScope { ScopeInvalid, Farm, WebApplication, Site, Web }

    /// <summary>A feature as its Feature.xml describes it.</summary>
    public class SPFeatureDefinition
    {
        public Guid Id { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Title { get; internal set; }
        public SPFeatureScope Scope { get; internal set; }
        public string ReceiverAssembly { get; internal set; }
        public string ReceiverClass { get; internal set; }
        public string RootDirectory { get; internal set; }
        public bool ActivateOnDefault { get; internal set; }
        /// <summary>The names of the CustomUpgradeAction elements of the Feature.xml.</summary>
        public List<string> UpgradeActions { get; internal set; }
        /// <summary>
        /// The culture is ignored in this stub and the Title attribute comes back exactly as
        /// Feature.xml gives it, unlike SharePoint, which returns the title localized for that
        /// culture.
        /// </summary>
        public string GetTitle(CultureInfo culture) { return Title; }

        internal SPFeatureReceiver CreateReceiver()
        {
            if (string.IsNullOrEmpty(ReceiverClass)) return null;
            var type = Type.GetType(ReceiverClass + ", " + ReceiverAssembly, true);
            return (SPFeatureReceiver)Activator.CreateInstance(type);
        }
    }

    public class SPFeatureDefinitionCollection : IEnumerable<SPFeatureDefinition>
    {
        private readonly Dictionary<Guid, SPFeatureDefinition> definitions = new Dictionary<Guid, SPFeatureDefinition>();
        public SPFeatureDefinition this[Guid id] { get { SPFeatureDefinition d; definitions.TryGetValue(id, out d); return d; } }
        public SPFeatureDefinition this[string name] { get { return definitions.Values.FirstOrDefault(d => d.DisplayName == name); } }

        /// <summary>Installs the feature whose Feature.xml lies at the path and calls its receiver's FeatureInstalled.</summary>
        public SPFeatureDefinition Add(string featureXmlPath, Guid solutionId, bool force)
        {
            var doc = new XmlDocument();
            doc.Load(featureXmlPath);
            var root = doc.DocumentElement;
            var definition = new SPFeatureDefinition
            {
                Id = new Guid(root.GetAttribute("Id")),
                Title = root.GetAttribute("Title"),
                DisplayName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(featureXmlPath)),
                Scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), root.GetAttribute("Scope")),
                ReceiverAssembly = root.GetAttribute("ReceiverAssembly"),
                ReceiverClass = root.GetAttribute("ReceiverClass"),
                RootDirectory = System.IO.Path.GetDirectoryName(featureXmlPath),
                ActivateOnDefault = !string.Equals(root.GetAttribute("ActivateOnDefault"), "FALSE", StringComparison.OrdinalIgnoreCase),
                UpgradeActions = root.GetElementsByTagName("CustomUpgradeAction", root.NamespaceURI).Cast<XmlElement>().Select(a => a.GetAttribute("Name")).ToList()
            };
            // A definition with the same Id is replaced here whether or not force is set, unlike
            // SharePoint, which refuses to install an already installed feature unless force is
            // given.
            definitions[definition.Id] = definition;
            var receiver = definition.CreateReceiver();
            if (receiver != null) receiver.FeatureInstalled(new SPFeatureReceiverProperties(definition, null));
            return definition;
        }
        public IEnumerator<SPFeatureDefinition> GetEnumerator() { return definitions.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFeature
    {
        internal SPFeature(SPFeatureDefinition definition, object parent) { Definition = definition; Parent = parent; Properties = new Hashtable(); }
        public SPFeatureDefinition Definition { get; private set; }
        public Guid DefinitionId { get { return Definition.Id; } }
        public object Parent { get; private set; }
        public Hashtable Properties { get; private set; }
        public DateTime TimeActivated { get; internal set; }

        /// <summary>Upgrades the activated feature: calls its receiver's FeatureUpgrading once per custom upgrade action.</summary>
        public void Upgrade(bool force)
        {
            // Here force is ignored and no versions are compared, so every custom upgrade action
            // runs on each call, unlike SharePoint, which upgrades only a feature whose definition
            // has a newer version.
            var receiver = Definition.CreateReceiver();
            if (receiver == null) return;
            foreach (var action in Definition.UpgradeActions)
                receiver.FeatureUpgrading(new SPFeatureReceiverProperties(Definition, this), action, new Dictionary<string, string>());
        }
    }

    /// <summary>The features activated at one scope (farm, web application, site or web).</summary>
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly object parent;
        private readonly HashSet<Guid> active;
        internal SPFeatureCollection(object parent) : this(parent, new HashSet<Guid>()) { }
        internal SPFeatureCollection(object parent, HashSet<Guid> active) { this.parent = parent; this.active = active; }
        public int Count { get { return active.Count; } }
        public SPFeature this[Guid id]
        {
            get
            {
                if (!active.Contains(id)) return null;
                var definition = SPFarm.Local.FeatureDefinitions[id];
                return definition == null ? null : new SPFeature(definition, parent);
            }
        }
        public SPFeature Add(Guid featureId) { return Add(featureId, false); }
        /// <summary>Activates the feature here and calls its receiver's FeatureActivated.</summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            // The definition's scope is never compared with this collection's scope here, unlike
            // SharePoint, which refuses to activate a feature at a scope other than its own.
            var definition = SPFarm.Local.FeatureDefinitions[featureId];
            if (definition == null) throw new SPException("Feature '" + featureId + "' is not installed in this farm, and cannot be added to this scope.");
            if (active.Contains(featureId) && !force) throw new InvalidOperationException("Feature '" + featureId + "' is already activated at scope '" + definition.Scope + "'.");
            active.Add(featureId);
            var feature = new SPFeature(definition, parent) { TimeActivated = DateTime.Now };
            var receiver = definition.CreateReceiver();
            if (receiver != null)
            {
                try { receiver.FeatureActivated(new SPFeatureReceiverProperties(definition, feature)); }
                catch { active.Remove(featureId); throw; }
            }
            return feature;
        }
        public void Remove(Guid featureId) { Remove(featureId, false); }
        /// <summary>Calls the receiver's FeatureDeactivating and deactivates the feature here.</summary>
        public void Remove(Guid featureId, bool force)
        {
            var feature = this[featureId];
            if (feature == null) { if (force) return; throw new ArgumentException("Feature '" + featureId + "' is not activated at this scope."); }
            var receiver = feature.Definition.CreateReceiver();
            if (receiver != null) receiver.FeatureDeactivating(new SPFeatureReceiverProperties(feature.Definition, feature));
            active.Remove(featureId);
        }
        public IEnumerator<SPFeature> GetEnumerator() { return active.ToList().Select(id => this[id]).Where(f => f != null).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
    public class SPFeatureQueryResultCollection : List<SPFeature> { }

    public class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeatureDefinition definition, SPFeature feature) { Definition = definition; Feature = feature; }
        public SPFeatureDefinition Definition { get; private set; }
        public SPFeature Feature { get; private set; }
        public SPSite UserCodeSite { get { return Feature == null ? null : Feature.Parent as SPSite ?? (Feature.Parent is SPWeb ? ((SPWeb)Feature.Parent).Site : null); } }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUpgrading(SPFeatureReceiverProperties properties, string upgradeActionName, IDictionary<string, string> parameters) { }
    }
}
