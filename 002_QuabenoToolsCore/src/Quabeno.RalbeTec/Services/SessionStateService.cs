using Quabeno.RalbeTec;
using System;
using System.Web.SessionState;

namespace Quabeno.RalbeTec.Services
{
    /// <summary>
    /// Provides methods for accessing the session state of the current user.
    /// </summary>
    public static class SessionStateService
    {
        #region Navigation entries

        /// <summary>
        /// Gets a key used to save or read navigation entries from the session state.
        /// </summary>
        /// <param name="scopeId">Id of the scope the navigation entries belong to.</param>
        /// <param name="loginName">Login name of the user the navigation entries belong to.</param>
        /// <returns>Key for the given parameters.</returns>
        public static string GetNavigationEntriesKey(Guid scopeId, string loginName)
        {
            return "Quabeno.RalbeTec.Session.NavEntries_" + scopeId.ToString("N") + "_" + loginName;
        }


        /// <summary>
        /// Sets navigation entries within the session state.
        /// </summary>
        /// <param name="sessionState">Session state to save the navigation entries in.</param>
        /// <param name="scopeId">Id of the scope the navigation entries belong to.</param>
        /// <param name="loginName">Login name of the user the navigation entries belong to.</param>
        /// <param name="navigationEntries">Navigation entries to be saved within the session state.</param>
        public static void SetNavigationEntries(HttpSessionState sessionState, Guid scopeId, string loginName, NavigationEntryCollection navigationEntries)
        {
            string serialized = ScopeConfigService.SerializeNavigationEntries(navigationEntries);
            sessionState[GetNavigationEntriesKey(scopeId, loginName)] = serialized;
        }

        /// <summary>
        /// Gets navigation entries from the session state.
        /// </summary>
        /// <param name="sessionState">Session state to save the navigation entries in.</param>
        /// <param name="scopeId">Id of the scope the navigation entries belong to.</param>
        /// <param name="loginName">Login name of the user the navigation entries belong to.</param>
        /// <returns>Navigation entries from the session state, or a new <c>NavigationEntryCollection</c> if the session does not contain any navigation entries.</returns>
        public static NavigationEntryCollection GetNavigationEntries(HttpSessionState sessionState, Guid scopeId, string loginName)
        {
            string serialized = sessionState[GetNavigationEntriesKey(scopeId, loginName)] as string;
            if (serialized != null)
            {
                return ScopeConfigService.DeserializeNavigationEntries(serialized);
            }

            return new NavigationEntryCollection();
        }

        #endregion
    }
}
