using Quabeno.Tools.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// Class representing a Person or Group column or value.
    /// </summary>
    internal class UserValue
    {
        /// <summary>
        /// [Read only] `DisplayName` ` value.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// [Read only] `Emails` ` value.
        /// </summary>
        public string Email { get; private set; }

        /// <summary>
        /// [Read only] `LoginName` ` value.
        /// </summary>
        public string LoginName { get; private set; }

        /// <summary>
        /// Constructs an instance of type <see cref="UserValue" />.
        /// </summary>
        /// <param name="searchResultUserData">"Person or Group" string to map to  ` DisplayName `, ` Emails ` and ` LoginName ` value respectivly.</param>
        public UserValue(string searchResultUserData)
        {
            // Null input is treated as empty, and then all three values end up empty.
            if (searchResultUserData == null)
            {
                searchResultUserData = string.Empty;
            }

            // Only the text before the first ';' is kept, so every user after the first is
            // dropped.
            int semicolonIndex = searchResultUserData.IndexOf(';');
            if (semicolonIndex >= 0)
            {
                //References the first user alone for people and group fields
                searchResultUserData = searchResultUserData.Remove(semicolonIndex);
            }

            // The parts are read in the order email, display name, login name, split on " | " and
            // trimmed. Missing or blank parts become empty strings.
            string[] parts = searchResultUserData.Split(new string[] { " | " }, StringSplitOptions.None).Select(n => n.Trim()).ToArray();

            string email = parts.Length > 0 && !parts[0].IsNullOrWhitespace() ? parts[0] : string.Empty;
            string displayName = parts.Length > 1 && !parts[1].IsNullOrWhitespace() ? parts[1] : string.Empty;
            string loginName = parts.Length > 2 && !parts[2].IsNullOrWhitespace() ? parts[2] : string.Empty;

            // Everything up to the first space in the login part is dropped. For example, "abc
            // def" gives "def".
            int spaceIndex = loginName.IndexOf(' ');
            if (spaceIndex >= 0)
            {
                loginName = loginName.Substring(spaceIndex).Trim();
            }

            this.Email = email ?? string.Empty;
            this.DisplayName = displayName ?? string.Empty;
            this.LoginName = loginName ?? string.Empty;
        }

        #region Methods

        /// <summary>
        /// Returns a value representing a readable result to the "Person or Group" string returned in a column field as part of a search result.
        /// </summary>
        public override string ToString()
        {
            // Display name comes first, then login name, each followed by " (email)" when an email
            // exists. Email alone is the last choice.
            if (!string.IsNullOrEmpty(this.DisplayName))
            {
                return this.DisplayName + (string.IsNullOrEmpty(this.Email) ? string.Empty : " (" + this.Email + ")");
            }

            if (!string.IsNullOrEmpty(this.LoginName))
            {
                return this.LoginName + (string.IsNullOrEmpty(this.Email) ? string.Empty : " (" + this.Email + ")");
            }

            if (!string.IsNullOrEmpty(this.Email))
            {
                return this.Email;
            }

            // When all three values are empty, this falls back to object.ToString, which gives the
            // type name.
            return base.ToString();
        }
        #endregion
    }
}
