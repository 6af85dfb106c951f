/*
 * One history record holding a version id, a user id and user value, a date and a text. Its
 * properties can be set only inside this assembly.
 */
using System;

namespace Quabeno.Tools.SharePoint.Data
{
    internal class TextHistoryValue
    {
        #region Constructors

        internal TextHistoryValue() { }
        #endregion

        #region Public Properties
        public int VersionId { get; internal set; }
        public int UserId { get; internal set; }
        public string UserValue { get; internal set; }
        public DateTime Date { get; internal set; }
        public string Text { get; internal set; }
        #endregion
    }
}
