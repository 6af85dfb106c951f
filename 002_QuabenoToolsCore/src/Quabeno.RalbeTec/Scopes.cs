namespace Quabeno.RalbeTec
{
  /// <summary>
  /// Provides the available scopes.
  /// </summary>
  public enum Scopes
  {
    /// <summary>
    /// Not defined.
    /// </summary>
    Undefined,
    /// <summary>
    /// Farm.
    /// </summary>
    Farm,
    /// <summary>
    /// Web application.
    /// </summary>
    WebApplication,
    /// <summary>
    /// Site collection.
    /// </summary>
    Site,
    /// <summary>
    /// Web.
    /// </summary>
    Web
  }
}
