// Stand-in for SharePoint Server 2013 managed metadata (Microsoft.SharePoint.Taxonomy): an empty term store, so the
// library code that binds taxonomy fields compiles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomySession
    {
        /// <summary>
        /// Each session gets a new, empty term store with a fresh random Id, where SharePoint
        /// returns the term store configured for the site.
        /// </summary>
        public TaxonomySession(SPSite site) { DefaultSiteCollectionTermStore = new TermStore(); }
        public TermStore DefaultSiteCollectionTermStore { get; private set; }
    }
    public class TermStore
    {
        public TermStore() { Id = Guid.NewGuid(); Groups = new GroupCollection(); }
        public Guid Id { get; private set; }
        public GroupCollection Groups { get; private set; }
    }
    public class Group
    {
        public Group() { TermSets = new TermSetCollection(); }
        public string Name { get; set; }
        public TermSetCollection TermSets { get; private set; }
    }
    public class GroupCollection : List<Group>
    {
        public Group this[string name] { get { return this.FirstOrDefault(g => g.Name == name); } }
    }
    public class TermSet
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public TermStore TermStore { get; set; }
    }
    public class TermSetCollection : List<TermSet>
    {
        public TermSet this[string name] { get { return this.FirstOrDefault(t => t.Name == name); } }
    }
    public class TaxonomyField : SPFieldLookup
    {
        internal TaxonomyField(XmlElement schema) : base(schema) { }
        public Guid SspId { get; set; }
        public Guid TermSetId { get; set; }
        public Guid AnchorId { get; set; }
        public string TargetTemplate { get; set; }
        public bool IsPathRendered { get; set; }
    }
}
