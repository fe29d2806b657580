// Completes the search box from autocomplete.gallatix (a JSON array of strings) in a dropdown list; needs jQuery 1.x.
(function (window, $) {
    if (!$) {
        return;
    }
    var ui = window.GallaTixUI = window.GallaTixUI || {};
    var KEY_ENTER = 13, KEY_ESCAPE = 27, KEY_UP = 38, KEY_DOWN = 40;

    // Called by gallatix.js with the gallaTix settings once the page is ready.
    ui.autoComplete = function (settings) {
        if (!settings || !settings.autoCompleteSearchBoxJSSelector) {
            return;
        }
        $(settings.autoCompleteSearchBoxJSSelector).each(function () {
            if (!$(this).data('gallatixAutoComplete')) {
                $(this).data('gallatixAutoComplete', true);
                attach($(this), settings);
            }
        });
    };

    function attach($box, settings) {
        var $list = $('<ul class="ess-autocomplete"></ul>').hide().appendTo(document.body);
        var items = [], active = -1, lastQuery = null, timer = null, request = null;

        $box.attr('autocomplete', 'off');

        function isOpen() {
            return items.length > 0;
        }

        function close() {
            $list.hide().empty();
            items = [];
            active = -1;
        }

        function highlight(index) {
            var $items = $list.children('li');
            $items.removeClass('ess-autocomplete-active');
            active = index;
            if (index >= 0) {
                $items.eq(index).addClass('ess-autocomplete-active');
            }
        }

        // Submits the search form with the search button, so the button's name and value go along.
        function submit() {
            var form = $box.closest('form')[0];
            var $button = $(settings.searchButtonJSSelector).filter(function () {
                return !form || $(this).closest('form')[0] === form;
            });
            if ($button.length) {
                $button.first().click();
            } else if (form) {
                form.submit();
            }
        }

        function choose(index) {
            if (index < 0 || index >= items.length) {
                return;
            }
            $box.val(items[index]);
            lastQuery = items[index];
            close();
            submit();
        }

        function show(data) {
            close();
            if (!$.isArray(data) || !data.length) {
                return;
            }
            $.each(data, function (i, text) {
                items.push(String(text));
                $('<li></li>').text(String(text)).appendTo($list);
            });
            var offset = $box.offset();
            $list.css({
                position: 'absolute',
                left: offset.left,
                top: offset.top + $box.outerHeight(),
                minWidth: $box.outerWidth()
            }).show();
        }

        function fetch() {
            var query = $.trim($box.val());
            if (query === lastQuery) {
                return;
            }
            lastQuery = query;
            if (request) {
                request.abort();
            }
            if (!query) {
                close();
                return;
            }
            request = $.ajax({
                url: settings.rootPath + 'autocomplete.gallatix',
                data: {
                    sn: settings.searchIndexName,
                    sl: settings.sl,
                    q: query,
                    limit: 10,
                    timestamp: new Date().getTime()
                },
                dataType: 'json',
                success: function (data) {
                    // Answers to an older query are dropped.
                    if (query === $.trim($box.val())) {
                        show(data);
                    }
                },
                complete: function () {
                    request = null;
                }
            });
        }

        $list.on('mouseenter', 'li', function () {
            highlight($(this).index());
        }).on('mousedown', 'li', function (e) {
            // mousedown comes before the box's blur, which would close the list.
            e.preventDefault();
            choose($(this).index());
        });

        $box.on('keydown', function (e) {
            switch (e.which) {
                case KEY_DOWN:
                    if (isOpen()) {
                        highlight(active + 1 < items.length ? active + 1 : 0);
                    } else {
                        lastQuery = null;
                        fetch();
                    }
                    e.preventDefault();
                    break;
                case KEY_UP:
                    if (isOpen()) {
                        highlight(active > 0 ? active - 1 : items.length - 1);
                        e.preventDefault();
                    }
                    break;
                case KEY_ENTER:
                    if (isOpen() && active >= 0) {
                        e.preventDefault();
                        choose(active);
                    } else {
                        close();
                    }
                    break;
                case KEY_ESCAPE:
                    if (isOpen()) {
                        e.preventDefault();
                    }
                    close();
                    break;
            }
        }).on('keyup', function (e) {
            if (e.which === KEY_DOWN || e.which === KEY_UP || e.which === KEY_ENTER || e.which === KEY_ESCAPE) {
                return;
            }
            window.clearTimeout(timer);
            timer = window.setTimeout(fetch, 150);
        }).on('blur', function () {
            window.setTimeout(close, 150);
        });

        $(window).on('resize', close);
    }
}(window, window.jQuery));
