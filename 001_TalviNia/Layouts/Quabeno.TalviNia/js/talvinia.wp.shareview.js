/* FilePoint share list web part: the functions its server output calls (dialog, client-side paging). */
var Quabeno = Quabeno || {};
Quabeno.FilePoint = Quabeno.FilePoint || {};
Quabeno.FilePoint.WebParts = Quabeno.FilePoint.WebParts || {};

Quabeno.FilePoint.WebParts.ShareView = {
    /** The rows shown: the page ending before LastItem; ItemsPerPage 0 shows all. */
    Paging: { ItemsPerPage: 0, LastItem: 0 },

    /** Opens a form (CreateShare.aspx) in a dialog frame over the page; its close link (or the form) closes it. */
    openSPDialog: function (title, url) {
        var dialog = jQuery('<div class="lsfp-dialog"><a class="lsfp-dialog-close" href="#">&times;</a><iframe></iframe></div>').attr('title', title).appendTo('body');
        dialog.find('iframe').attr('src', url + (url.indexOf('?') < 0 ? '?' : '&') + 'IsDlg=1');
        dialog.find('.lsfp-dialog-close').click(function () { dialog.remove(); return false; });
    },

    /** Starts paging the table anew with the view's row limit. */
    initPaging: function (itemsPerPage) {
        var paging = Quabeno.FilePoint.WebParts.ShareView.Paging;
        paging.ItemsPerPage = itemsPerPage;
        paging.LastItem = itemsPerPage;
        jQuery(Quabeno.FilePoint.WebParts.ShareView.showPage);
    },

    pagingNext: function () {
        var paging = Quabeno.FilePoint.WebParts.ShareView.Paging;
        if (paging.LastItem < jQuery('.lsfp-viewwebpart tr.lsfp-share-row').length) {
            paging.LastItem += paging.ItemsPerPage;
            Quabeno.FilePoint.WebParts.ShareView.showPage();
        }
    },

    pagingPrev: function () {
        var paging = Quabeno.FilePoint.WebParts.ShareView.Paging;
        if (paging.LastItem > paging.ItemsPerPage) {
            paging.LastItem -= paging.ItemsPerPage;
            Quabeno.FilePoint.WebParts.ShareView.showPage();
        }
    },

    showPage: function () {
        var paging = Quabeno.FilePoint.WebParts.ShareView.Paging;
        jQuery('.lsfp-viewwebpart tr.lsfp-share-row').each(function (index) {
            jQuery(this).toggle(paging.ItemsPerPage <= 0 || (index >= paging.LastItem - paging.ItemsPerPage && index < paging.LastItem));
        });
    }
};

jQuery(Quabeno.FilePoint.WebParts.ShareView.showPage);
