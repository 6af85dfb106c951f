namespace Quabeno.RalbeTec.Utilities
{
    /// <summary>
    /// Provides methods to ease the handling of the scope setting.
    /// </summary>
    public static class ScopeUtility
    {
        /// <summary>
        /// Gets the scope from HTTP request param.
        /// </summary>
        /// <param name="scope">The request param value.</param>
        /// <returns>A valid <c>Scope</c> value or <c>Scopes.Undefined</c> if the value not supported.</returns>
        public static Scopes GetScope(string scope)
        {
            if (!string.IsNullOrEmpty(scope))
            {
                // Matching is case-insensitive: "Site", "SITE" and "site" all give Scopes.Site;
                // any other text gives Undefined.
                switch (scope.ToUpper())
                {
                    case "FARM":
                        return Scopes.Farm;
                    case "WEBAPP":
                        return Scopes.WebApplication;
                    case "SITE":
                        return Scopes.Site;
                    case "WEB":
                        return Scopes.Web;
                }
            }

            return Scopes.Undefined;
        }

        /// <summary>
        /// Gets the HTTP request param value for a scope.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <returns>The request param value or <c>string.Empty</c> if the value not supported.</returns>
        public static string GetScope(Scopes scope)
        {
            // This is the inverse of the string overload, so values round-trip: WebApplication
            // gives "webapp", which parses back to WebApplication. Undefined and any unlisted
            // value give an empty string, which parses back to Undefined.
            switch (scope)
            {
                case Scopes.Farm:
                    return "farm";
    
                case Scopes.WebApplication:
                    return "webapp";
    
                case Scopes.Site:
                    return "site";
    
                case Scopes.Web:
                    return "web";
    
                case Scopes.Undefined:
                default:
                    return string.Empty;
            }
        }
    }
}
