// Reports clicks on search hits and best bets to clicktracking.gallatix/hit|bestbet before the browser follows the link.
(function (window, document) {
    var ui = window.GallaTixUI = window.GallaTixUI || {};
    var HIT_PREFIX = 'ess-hitNumber-', RESPONSE_PREFIX = 'ess-responseId-';

    function hasClass(el, name) {
        return (' ' + (el.className || '') + ' ').indexOf(' ' + name + ' ') >= 0;
    }

    function ancestor(el, test) {
        for (; el && el.nodeType === 1; el = el.parentNode) {
            if (test(el)) {
                return el;
            }
        }
        return null;
    }

    function nameStarts(el, prefix) {
        var name = el.getAttribute('name');
        return name && name.indexOf(prefix) === 0 ? name.substring(prefix.length) : null;
    }

    // The response id of the first result on the page, for best bets, which sit outside it.
    function firstResponseId() {
        var all = document.getElementsByTagName('*');
        for (var i = 0; i < all.length; i++) {
            var rid = nameStarts(all[i], RESPONSE_PREFIX);
            if (rid) {
                return rid;
            }
        }
        return null;
    }

    // 1-based position of a best bet among the best bets on the page.
    function bestBetPosition(bet) {
        var all = document.getElementsByTagName(bet.tagName), n = 0;
        for (var i = 0; i < all.length; i++) {
            if (hasClass(all[i], 'ess-bestBet')) {
                n++;
                if (all[i] === bet) {
                    return n;
                }
            }
        }
        return n;
    }

    // Waits for the answer (a synchronous GET), so the report is sent before the page is left.
    function send(url) {
        try {
            if (window.jQuery) {
                window.jQuery.ajax({ url: url, async: false, cache: false });
            } else {
                var xhr = window.XMLHttpRequest ? new XMLHttpRequest() : new window.ActiveXObject('Microsoft.XMLHTTP');
                xhr.open('GET', url + '&timestamp=' + new Date().getTime(), false);
                xhr.send(null);
            }
        } catch (e) {
            // A failed report must never stop the visitor's click.
        }
    }

    ui.registerClick = function (settings, type, hitUrl, responseId, position) {
        var e = encodeURIComponent;
        send(settings.rootPath + 'clicktracking.gallatix/' + type +
            '?sn=' + e(settings.searchIndexName) +
            '&hu=' + e(hitUrl) +
            '&si=' + e(settings.sessionId) +
            (responseId ? '&rid=' + e(responseId) : '') +
            (position ? '&pisr=' + e(position) : ''));
    };

    function onClick(event) {
        event = event || window.event;
        var settings = ui.settings ? ui.settings() : window.gallaTix;
        var link = ancestor(event.target || event.srcElement, function (el) {
            return el.tagName.toUpperCase() === 'A' && el.getAttribute('href');
        });
        if (!settings || !link) {
            return;
        }
        var href = link.getAttribute('href');
        if (href.charAt(0) === '#' || href.indexOf('javascript:') === 0) {
            return;
        }

        // A hit: <a class="ess-hitLink" name="ess-hitNumber-{n}"> inside <section name="ess-responseId-{rid}">.
        var hitNumber = nameStarts(link, HIT_PREFIX);
        if (hitNumber) {
            var result = ancestor(link, function (el) { return nameStarts(el, RESPONSE_PREFIX) !== null; });
            if (result) {
                ui.registerClick(settings, 'hit', href, nameStarts(result, RESPONSE_PREFIX), hitNumber);
            }
            return;
        }

        // A best bet: the link inside <section class="ess-searchResult ess-bestBet ess-box">.
        var bet = ancestor(link, function (el) { return hasClass(el, 'ess-bestBet'); });
        if (bet) {
            ui.registerClick(settings, 'bestbet', href, firstResponseId(), bestBetPosition(bet));
        }
    }

    // Called by gallatix.js with the gallaTix settings once the page is ready.
    ui.clickRegistration = function () {
        if (ui.clicksWired) {
            return;
        }
        ui.clicksWired = true;
        if (document.addEventListener) {
            document.addEventListener('click', onClick, false);
        } else if (document.attachEvent) {
            document.attachEvent('onclick', onClick);
        }
    };
}(window, document));
