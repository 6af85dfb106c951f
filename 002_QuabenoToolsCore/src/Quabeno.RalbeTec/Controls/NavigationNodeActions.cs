namespace Quabeno.RalbeTec.Controls
{
  /// <summary>
  /// Provides the available node operation identifier.
  /// </summary>
  public enum NavigationNodeActions
  {
    /// <summary>
    /// MoveUp
    /// </summary>
    MoveUp,
    /// <summary>
    /// MoveDown
    /// </summary>
    MoveDown,
    /// <summary>
    /// AddSubNode
    /// </summary>
    AddSubNode,
    /// <summary>
    /// RemoveNode
    /// </summary>
    RemoveNode,
    /// <summary>
    /// EditNode
    /// </summary>
    EditNode,
    /// <summary>
    /// Insert node
    /// </summary>
    InsertNode,
    /// <summary>
    /// Update node
    /// </summary>
    UpdateNode
  }
}
