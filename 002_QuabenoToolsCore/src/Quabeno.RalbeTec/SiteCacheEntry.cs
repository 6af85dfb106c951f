/*
 * Record of a site's URL, title, description and whether it is a sub web; each value is set only
 * in the constructor and is read-only to callers.
 */
namespace Quabeno.RalbeTec
{
    public class SiteCacheEntry
    {
        public SiteCacheEntry(string url, string title, string description, bool isSubWeb)
        {
            this.Url = url;
            this.Title = title;
            this.Description = description;
            this.IsSubWeb = isSubWeb;
        }

        public string Url { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public bool IsSubWeb { get; private set; }
    }
}
