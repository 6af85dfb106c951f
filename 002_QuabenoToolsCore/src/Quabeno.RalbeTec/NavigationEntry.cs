/*
 * Serializable node of a navigation tree: each entry carries its display data, per-language
 * overrides, visibility flags and a list of child entries. The parameterless constructor gives
 * each new entry a fresh GUID as its string Id. Both constructors start with empty child and
 * localization collections rather than null.
 */
using System;
using System.Xml.Serialization;

namespace Quabeno.RalbeTec
{
    [Serializable]
    public class NavigationEntry
    {
        public NavigationEntry() : this(Guid.NewGuid())
        {
        }

        public NavigationEntry(Guid id)
        {
            this.Id = id.ToString();
            this.Children = new NavigationEntryCollection();
            this.Localizations = new NavigationEntryLocalizationCollection();
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public NavigationEntryLocalizationCollection Localizations { get; set; }

        public string Url { get; set; }

        public string Filter { get; set; }

        public bool Hidden { get; set; }

        public string[] Audiences { get; set; }

        public bool SecurityTrimmed { get; set; }

        public bool NewTab { get; set; }

        public bool TrimWhenNoChilds { get; set; }

        public NavigationEntryType Type { get; set; }

        public NavigationEntryCollection Children { get; set; }
    }
}
