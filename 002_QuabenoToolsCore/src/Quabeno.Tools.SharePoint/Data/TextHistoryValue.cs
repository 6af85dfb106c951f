using System;

namespace Quabeno.Tools.SharePoint.Data
{
  /// <summary>Entity class holding text history values. Used by <see cref="TextHistoryValueCollection"/>.</summary>
  internal class TextHistoryValue
  {
    /// <summary>Constructor method. Internal to prevent instantiation.</summary>
    internal TextHistoryValue()
    {
    }

    /// <summary>Gets or sets the version.</summary>
    /// <value>Version.</value>
    public int VersionId { get; internal set; }

    /// <summary>Gets or sets the version user ID.</summary>
    /// <value>Version user ID.</value>
    public int UserId { get; internal set; }

    /// <summary>Gets or sets the version user value.</summary>
    /// <value>Version user value.</value>
    public string UserValue { get; internal set; }

    /// <summary>Gets or sets the version date.</summary>
    /// <value>Version date.</value>
    public DateTime Date { get; internal set; }

    /// <summary>Gets or sets the version text.</summary>
    /// <value>Version text.</value>
    public string Text { get; internal set; }
  }
}
