// Sets up the search page from the gallaTix settings (noncachedjavascript.gallatix/gallatix): fills the hidden si field and starts autocomplete and click registration when loaded.
(function (window, document) {
    var ui = window.GallaTixUI = window.GallaTixUI || {};

    // The settings object written by NonCachedJavascriptCommand; null when the page lacks it.
    ui.settings = function () {
        var s = window.gallaTix;
        if (!s) {
            return null;
        }
        if (!s.rootPath) {
            s.rootPath = '/';
        }
        return s;
    };

    function start() {
        var s = ui.settings();
        if (ui.started || !s) {
            return;
        }
        ui.started = true;

        // The hidden field rendered by FormSearchBox/GenerateHiddenSessionId.
        var si = document.getElementById('si');
        if (si && s.sessionId) {
            si.value = s.sessionId;
        }

        if (typeof ui.autoComplete === 'function') {
            ui.autoComplete(s);
        }
        if (typeof ui.clickRegistration === 'function') {
            ui.clickRegistration(s);
        }
    }

    // Runs once the document is ready, so the other GallaTix scripts have loaded whatever their order.
    if (window.jQuery) {
        window.jQuery(start);
    } else if (document.readyState === 'complete') {
        window.setTimeout(start, 0);
    } else if (document.addEventListener) {
        document.addEventListener('DOMContentLoaded', start, false);
        window.addEventListener('load', start, false);
    } else if (window.attachEvent) {
        window.attachEvent('onload', start);
    }
}(window, document));
