namespace Quabeno.RalbeTec
{
  /// <summary>
  /// Provides the available node entry types.
  /// </summary>
  public enum NavigationEntryType
  {
    /// <summary>
    /// Not defined.
    /// </summary>
    Undefined,
    /// <summary>
    /// The root node within the auto-gegenrated site map.
    /// </summary>
    RootNode,
    /// <summary>
    /// A static node within the auto-generated site map.
    /// </summary>
    StaticSubNode,
    /// <summary>
    /// A force-hidden node within the auto-generated site map.
    /// </summary>
    DynamicSubNodeWeb,
    /// <summary>
    /// A sub-site inside the site node which is recursevly resolved by system.
    /// </summary>
    DynamicSubNodeSite
  }
}
