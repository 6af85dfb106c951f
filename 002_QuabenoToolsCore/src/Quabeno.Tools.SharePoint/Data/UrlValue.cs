using System.ComponentModel;

namespace Quabeno.Tools.SharePoint.Data
{
  /// <summary>Entity class holding a URL.</summary>
  [TypeConverter(typeof(UrlConverter))]
  internal class UrlValue
  {
    /// <summary>Gets or sets the URL.</summary>
    /// <value>URL.</value>
    public string Url { get; set; }

    /// <summary>Gets or sets the URL description.</summary>
    /// <value>URL description.</value>
    public string Description { get; set; }
  }
}
