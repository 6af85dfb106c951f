namespace Quabeno.RalbeTec
{
  /// <summary>
  /// Provides the available node resolution behaviors.
  /// </summary>
  public enum NodeResolutionBehaviors
  {
    /// <summary>
    /// Not defined.
    /// </summary>
    Undefined,
    /// <summary>
    /// Show.
    /// </summary>
    Show
  }
}
