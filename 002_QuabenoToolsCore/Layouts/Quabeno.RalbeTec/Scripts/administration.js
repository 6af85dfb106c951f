// RalbeTec administration: the client functions the configuration page, the navigation editor and their dialogs call.
var LS = LS || {};

LS.NavigationEditor = {
    /** Opens the node dialog; after a node was saved there, posts the editor's page back so the tree shows the draft. */
    openDialog: function (url, title, allowMaximize, width, height) {
        SP.UI.ModalDialog.showModalDialog({
            url: url, title: title, allowMaximize: allowMaximize, width: width, height: height,
            dialogReturnValueCallback: function (result) {
                if (result === SP.UI.DialogResult.OK) {
                    document.forms[0].submit();
                }
            }
        });
    },

    /** Asks before a link's action runs (delete). */
    linkConfirm: function (link, message) {
        return window.confirm(message);
    },

    /** Runs in the node dialog once the node is in the draft: closes the dialog with OK. */
    commitNodeData: function () {
        SP.UI.ModalDialog.commonModalDialogClose(SP.UI.DialogResult.OK, '');
    }
};

var Quabeno = Quabeno || {};
Quabeno.RalbeTec = Quabeno.RalbeTec || {};

Quabeno.RalbeTec.Config = {
    /** Downloads the scope's configuration file. */
    exportConfig: function (url) {
        window.location.href = url;
    },

    /** Opens the import dialog; after an import the page is loaded again to show the stored configuration. */
    openDialog: function (url, title, allowMaximize, width, height) {
        SP.UI.ModalDialog.showModalDialog({
            url: url, title: title, allowMaximize: allowMaximize, width: width, height: height,
            dialogReturnValueCallback: function (result) {
                if (result === SP.UI.DialogResult.OK) {
                    window.location.href = window.location.href;
                }
            }
        });
    }
};
