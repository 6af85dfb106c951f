// Stand-in for SharePoint Server 2013's client script (SP.SOD, SP.UI.ModalDialog): the parts the project's pages call.
var SP = SP || {};
SP.SOD = { executeFunc: function (key, typeName, fn) { fn(); } };
SP.UI = SP.UI || {};
SP.UI.DialogResult = { invalid: -1, cancel: 0, OK: 1 };

SP.UI.ModalDialog = {
    /** Shows options.url in a frame over the page; closing it calls options.dialogReturnValueCallback(result, value). */
    showModalDialog: function (options) {
        var frame = document.createElement('iframe');
        frame.src = options.url;
        frame.title = options.title || '';
        frame.style.cssText = 'position:fixed;top:5%;left:10%;width:' + (options.width ? options.width + 'px' : '80%') +
            ';height:' + (options.height ? options.height + 'px' : '90%') + ';background:#fff;border:1px solid #888;z-index:1000';
        frame.closeDialog = function (result, value) {
            frame.parentNode.removeChild(frame);
            if (options.dialogReturnValueCallback) {
                options.dialogReturnValueCallback(result, value);
            }
        };
        frame.commitPopup = function (value) { frame.closeDialog(SP.UI.DialogResult.OK, value); };
        document.body.appendChild(frame);
    },

    /** Closes the dialog the calling page is shown in. */
    commonModalDialogClose: function (result, value) {
        var frame = window.frameElement;
        if (frame && frame.closeDialog) {
            frame.closeDialog(result, value);
        }
    }
};
