// Drives the cached page: shows or hides the GallaTix note and steps through the marked words (#kwic0 to #kwicN) named by the SIPN_* variables.
var GallaTixCache = { first: 0, last: -1, current: -1, hidden: false };

function GallaTixSetting(name, fallback) {
    return typeof window[name] === 'undefined' ? fallback : window[name];
}

// '#kwic7' -> 7; anything else -> fallback.
function GallaTixMarkNumber(selector, fallback) {
    var m = /kwic(-?\d+)$/.exec(String(selector || ''));
    return m ? parseInt(m[1], 10) : fallback;
}

// Called by the inline script that RenderCachedPage puts after the note.
function GallaTixInit() {
    GallaTixCache.first = GallaTixMarkNumber(GallaTixSetting('SIPN_kwicFirst', '#kwic0'), 0);
    GallaTixCache.last = GallaTixMarkNumber(GallaTixSetting('SIPN_kwicLast', '#kwic-1'), -1);
    GallaTixCache.current = -1;
    GallaTixCache.hidden = false;
    var toggle = document.getElementById('GallaTixNoteToggle');
    if (toggle) {
        toggle.innerHTML = GallaTixSetting('SIPN_hideInfoString', toggle.innerHTML);
    }
}

function GallaTixShowHideNote() {
    var info = document.getElementById('GallaTixNoteInfo');
    var toggle = document.getElementById('GallaTixNoteToggle');
    GallaTixCache.hidden = !GallaTixCache.hidden;
    if (info) {
        info.style.display = GallaTixCache.hidden ? 'none' : '';
    }
    if (toggle) {
        toggle.innerHTML = GallaTixCache.hidden ?
            GallaTixSetting('SIPN_showInfoString', 'Show') :
            GallaTixSetting('SIPN_hideInfoString', 'Hide');
    }
}

function GallaTixMarkElement(n) {
    var name = 'kwic' + n;
    return document.getElementById(name) || (document.getElementsByName(name) || [])[0] || null;
}

function GallaTixGoTo(n) {
    var c = GallaTixCache;
    if (c.last < c.first) {
        return;
    }
    if (n > c.last) {
        n = c.first;
    }
    if (n < c.first) {
        n = c.last;
    }
    var old = c.current >= 0 ? GallaTixMarkElement(c.current) : null;
    if (old) {
        old.className = old.className.replace(/\s*GallaTixCurrentMark/g, '');
    }
    c.current = n;
    var el = GallaTixMarkElement(n);
    if (el) {
        el.className += ' GallaTixCurrentMark';
        el.scrollIntoView(true);
    } else {
        // The page's own <base> would send '#kwicN' links to the original site, so go by SIPN_baseUrl.
        var base = String(GallaTixSetting('SIPN_baseUrl', window.location.href)).split('#')[0];
        window.location.href = base + '#kwic' + n;
    }
}

function GallaTixGoToNext() {
    GallaTixGoTo(GallaTixCache.current < 0 ? GallaTixCache.first : GallaTixCache.current + 1);
}

function GallaTixGoToPrev() {
    GallaTixGoTo(GallaTixCache.current < 0 ? GallaTixCache.last : GallaTixCache.current - 1);
}
