/*
 * Holds a link's URL and description. UrlConverter maps it to and from SharePoint field values.
 */
using System;
using System.ComponentModel;

namespace Quabeno.Tools.SharePoint.Data
{
    [Serializable]
    [TypeConverter(typeof(UrlConverter))]
    public class UrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }
}
