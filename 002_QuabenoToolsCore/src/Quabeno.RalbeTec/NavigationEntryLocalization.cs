/*
 * One language override for a navigation entry, keyed by LCID; all four values serialize as XML
 * attributes rather than child elements.
 */
using System;
using System.Xml.Serialization;

namespace Quabeno.RalbeTec
{
    [Serializable]
    public class NavigationEntryLocalization
    {
        [XmlAttribute]
        public int LCID { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string Url { get; set; }
    }
}
