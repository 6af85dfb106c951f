/*
 * Looks up a localized title, description or URL by LCID. Each lookup returns the value from the
 * first entry with that LCID, so later duplicates are ignored, and it returns null when no entry
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.RalbeTec
{
    [Serializable]
    public class NavigationEntryLocalizationCollection : List<NavigationEntryLocalization>
    {
        public string GetTitle(int lcid)
        {
            return this.Where(l => l.LCID == lcid).Select(l => l.Title).FirstOrDefault();
        }

        public string GetDescription(int lcid)
        {
            return this.Where(l => l.LCID == lcid).Select(l => l.Description).FirstOrDefault();
        }

        public string GetUrl(int lcid)
        {
            return this.Where(l => l.LCID == lcid).Select(l => l.Url).FirstOrDefault();
        }
    }
}
