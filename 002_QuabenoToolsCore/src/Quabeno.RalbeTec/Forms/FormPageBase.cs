/*
 * Base class for layouts pages that build SharePoint-styled form tables in code. One helper loads
 * the project's user controls from the control templates folder, another wraps a field control in
 * a labelled row, and a third creates the table. The rows use the ms-formlabel and ms-formbody
 * cell classes that go with the ms-formtable class set on that table.
 */
using System;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using Quabeno.RalbeTec.Controls;
using System.Text.RegularExpressions;
using Quabeno.RalbeTec.Services;
using System.Web.UI.WebControls;

namespace Quabeno.RalbeTec.Forms
{
    public class FormPageBase : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        protected Control GetProjectUserControl(string controlName)
        {
            string controlsFolderLocation = "/" + SPUtility.GetControlTemplatesFolder(SPContext.Current.Site).Trim('/') + "/Quabeno.RalbeTec/";
            // The '.ascx' extension is optional: 'NavigationEditor' and 'NavigationEditor.ascx'
            // resolve to the same file in the project folder.
            string controlLocation = controlsFolderLocation + controlName + (controlName.EndsWith(".ascx") ? string.Empty : ".ascx");

            return base.LoadControl(controlLocation);
        }

        /// <summary>
        /// Builds a two-cell row: a header with the HTML-encoded title, the description as its
        /// tooltip and an asterisk marker when required, then the field control. The row ID
        /// replaces spaces with underscores ('Node Title' gives 'Node_Title_Row'). The field
        /// control's existing ID is overwritten with one built from internalName unchanged.
        /// </summary>
        protected TableRow GetTableRow(string internalName, string title, string description, Control fieldControl, bool fieldRequired)
        {
            TableRow row = new TableRow();
            row.ID = Regex.Replace(internalName, "[ ]", "_") + "_Row";

            TableCell labelCell = new TableCell() { CssClass = "ms-formlabel", VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top };
            string fieldRequiredHtml = fieldRequired ? "<span class=\"ms-formvalidation\" title=\"" + LocalizationService.Instance.GetLocalizedString("Pages_Common_RequiredFieldDescription") + "\"> *</span>" : string.Empty;
            // A null description is replaced by an empty tooltip before encoding.
            labelCell.Controls.Add(new Literal() { Text = "<h3 class=\"ms-standardheader\" title=\"" + SPHttpUtility.HtmlEncode(description ?? string.Empty) + "\"><nobr>" + SPHttpUtility.HtmlEncode(title) + fieldRequiredHtml + "</nobr></h3>" });
            row.Cells.Add(labelCell);

            TableCell fieldCell = new TableCell() { CssClass = "ms-formbody", VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top, Width = Unit.Percentage(100.0) };
            fieldControl.ID = internalName + "_ValueControl";
            fieldCell.Controls.Add(fieldControl);
            row.Cells.Add(fieldCell);

            return row;
        }

        protected System.Web.UI.WebControls.Table GetTable()
        {
            System.Web.UI.WebControls.Table table = new System.Web.UI.WebControls.Table() { CssClass = "ms-formtable", Width = Unit.Percentage(100), CellSpacing = 0 };
            table.Style.Add("padding-left", "13px");
            table.Style.Add("padding-top", "13px");

            return table;
        }
    }
}
