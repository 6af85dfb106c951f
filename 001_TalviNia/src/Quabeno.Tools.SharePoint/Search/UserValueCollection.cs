using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// Collection of <see cref="UserValue" /> objects.
    /// </summary>
    internal class UserValueCollection : List<UserValue>
    {
        #region Constructor

        /// <summary>
        /// Constructs a new instance of type <see cref="UserValueCollection" />.
        /// </summary>
        /// <param name="searchResultUserData">Semi-colon separated "Person or Group" value to map to proeprties.</param>
        public UserValueCollection(string searchResultUserData)
        {
            // Empty entries are dropped, so null, "" or ";;" give an empty collection. Each entry
            // already lacks ';', so UserValue's own cut at ';' never applies here.
            string[] users = (searchResultUserData ?? string.Empty).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToArray();
            this.AddRange(users.Select(d => new UserValue(d)));
        }

        #endregion
    }
}
