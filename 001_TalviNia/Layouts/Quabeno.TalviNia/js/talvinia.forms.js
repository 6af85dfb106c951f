/* FilePoint forms (CreateShare.aspx, FileShare.aspx): the functions their server output calls. */
var Quabeno = Quabeno || {};
Quabeno.FilePoint = Quabeno.FilePoint || {};

/** SharePoint's init.js defines this on its own pages; these pages have no SharePoint master page. */
window.STSNavigate = window.STSNavigate || function (url) { window.location.href = url; };

Quabeno.FilePoint.Forms = {
    /** Hides the "uploading" message once the upload's postback has come back. */
    unlockForm: function () {
        jQuery(function () { jQuery('.lsfp-loading').hide(); });
    },

    /** Closes the form's dialog: reloads the page that opened it, keeping its web part's chosen view (lsfpViewId). */
    closeDialog: function () {
        var opener = window.parent, selected = opener.jQuery ? opener.jQuery('.lsfp-viewbutton.selected').attr('id') : null;
        opener.location.href = opener.location.pathname + (selected ? '?lsfpViewId=' + selected.split('ViewID_')[1] : '');
    },

    /** Downloads the checked files of the list through the button's data-url (DownloadFiles.aspx, ids separated by '|'). */
    downloadSelected: function (button) {
        var ids = jQuery('.lsfp-files [data-itemid]').filter(function () { return jQuery(this).find('input:checked').length > 0; })
            .map(function () { return jQuery(this).attr('data-itemid'); }).get();
        if (ids.length > 0) {
            window.location.href = jQuery(button).attr('data-url') + ids.join('|');
        }
        return false;
    }
};

/** Unlocks the page once the download frame's response has set the "downloaded" cookie. */
Quabeno.FilePoint.checkDownload = function () {
    var timer = window.setInterval(function () {
        if (document.cookie.indexOf('downloaded=True') >= 0) {
            window.clearInterval(timer);
            jQuery('.lsfp-lockoverlay').hide();
        }
    }, 500);
};

/** Runs inside the download frame: shows the message in the page's error overlay. */
Quabeno.FilePoint.showErrorFromIFrame = function (message) {
    var page = window.parent.jQuery || jQuery;
    page('.lsfp-lockoverlay').hide();
    page('.lsfp-errorcontent').html(message);
    page('.lsfp-erroroverlay').removeClass('lsfp-hidden');
};
