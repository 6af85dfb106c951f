namespace Quabeno.RalbeTec
{
  /// <summary>
  /// Provides the available aggregation modes.
  /// </summary>
  public enum AggregationModes
  {
    /// <summary>
    /// Not defined.
    /// </summary>
    Undefined,
    /// <summary>
    /// Direct.
    /// </summary>
    Direct,
    /// <summary>
    /// Search.
    /// </summary>
    Search
  }
}
