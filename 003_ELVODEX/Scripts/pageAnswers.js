/* The pages' answers (included by Views/Shared/_LayoutApp). The editor and action answers are JSON for a page
   script: a string is the page to open; a Notification {Title, Message, Type, NewId ...} is a notice (Type 1, SaveResult, a
   NewId or one of the program's saved messages, the script tag's data-saved, tell a save from a refusal; a save whose Message
   is only the saved record's id, as SaveBin's, is told by the first saved message; one titled Success, as
   profile/AdjustPriceLevelDetails answers, is done); true, a number, an empty answer (profile/ReorderPriceLevels' null) or
   anything else is a done action.
   - form.editor-form is posted by ajax (unless a page script of its own posted it): after a save the user goes to the form's
     data-return page, else back to the page that opened the editor; a refusal is shown on the editor.
   - the links and forms that act on a record and answer JSON (a document's status and revision links, a line's and a bin's
     Delete, a row's Delete, form.json-action, reorderanalysis' update-properties, an order's discount and item sales tax
     forms) are called in place; the record's page is reloaded to show the result, a refusal shown on it. Such a link with a
     data-check address starts a job in the background and answers its key (item/StartTrackLotOrSerial): the data-check
     action (item/CheckKey) answers true while the job runs, and the page is reloaded once it is done.
   - a details page's related lists (ul.detail-tabs, _DetailTabs: their controllers' ChildList) are loaded into the page; the
     tab open is kept in the address (#tab id) so that a reload or a return shows it again.
   - a form with a field the program marks required (data-val-required, TagsHelper.AddRequiredAttribute's: _EditorFields,
     _RefPicker's id, _AddLine's quantity) left empty is not posted: its message (ValidationErrors.Required) is shown.
   A notice to show after a move is kept in sessionStorage until the next page shows it; pageNotice shows one for a page
   script of its own (style/_edit). */
(function ($) {
    var saved = ($('script[data-saved]').data('saved') || '').split('|');
    var actions = 'a.change-status, a.change-revision, a.line-link.delete, a.line-link.delete-bin, a.row-link.delete, a.json-action';
    var actionForms = 'form.json-action, form.update-properties, form.order-discount, form.order-sales-tax';

    function isNotice(a) { return a !== null && typeof a === 'object' && 'Message' in a && 'Type' in a; }
    function isSave(n) { return n.Type === 1 || n.NewId > 0 || n.Title === 'Success' || $.inArray(n.Message, saved) >= 0; }

    function show(n) {
        var box = $('#page-notice');
        if (!box.length) { box = $('<div id="page-notice"/>').prependTo($('#content').length ? '#content' : 'body'); }
        box.attr('class', 'notification notification-' + (isSave(n) ? 'saveresult' : 'error')).empty()
            .append($('<p class="message"/>').html(isSave(n) && /^\d+$/.test(n.Message) ? saved[0] : n.Message || ''));
    }
    window.pageNotice = show;

    function go(url, n) {
        if (n) { sessionStorage.setItem('elvodex-notice', JSON.stringify(n)); }
        if (url && url !== location.href) { location.href = url; } else { location.reload(); }
    }

    // the page that opened this one: the referrer, with the tab it had open
    var last = sessionStorage.getItem('elvodex-page');
    function opener() { return last && last.split('#')[0] === document.referrer ? last : document.referrer; }

    // an answer: back is where a save or a done action lands (null: this page again)
    function follow(answer, back, xhr, url) {
        if (typeof answer === 'string' && /^\s*</.test(answer)) {
            var landed = xhr && xhr.responseURL;
            if (landed && landed.split('?')[0].toLowerCase() !== $('<a/>').attr('href', url)[0].href.split('?')[0].toLowerCase()) { go(landed); }
            else if (/<html/i.test(answer)) { document.open(); document.write(answer); document.close(); }
            else { show({ Message: answer }); }
        } else if (typeof answer === 'string') {
            go(answer || back);
        } else if (isNotice(answer)) {
            if (isSave(answer)) { go(back, answer); } else { show(answer); }
        } else {
            go(back);
        }
    }

    function failed(x) { show({ Message: x.status + ' ' + x.statusText }); }

    function call(request, back) {
        var native = null;
        request.xhr = function () { return (native = $.ajaxSettings.xhr()); };
        $.ajax(request).done(function (answer) { follow(answer, back, native, request.url); })
            .fail(function (x) { if (x.status === 200 && !x.responseText) { follow(null, back); } else { failed(x); } });
    }

    // a form with a required field empty (see above), held back before any page script posts it
    document.addEventListener('submit', function (e) {
        var empty = $(e.target).find('[data-val-required]').filter(function () { return !$.trim(this.value); }).first();
        if (empty.length) { e.preventDefault(); e.stopPropagation(); show({ Message: empty.attr('data-val-required') }); $('#page-notice')[0].scrollIntoView(); }
    }, true);

    $(document).on('click', 'form.editor-form [type=submit]', function () {
        $(this.form).data('submitter', this.name ? this : null);
    });

    $(document).on('submit', 'form.editor-form', function (e) {
        var form = $(this);
        if (e.isDefaultPrevented() || form.is('.action-form[data-ajax]')) { return; }
        e.preventDefault();
        var data = new FormData(this), button = form.data('submitter');
        if (button) { data.append(button.name, button.value); }
        call({ url: form.attr('action'), type: form.attr('method') || 'post', data: data, processData: false, contentType: false },
            form.data('return') || opener() || null);
    });

    // a background job's key: its check action is asked every half second until it answers the job done
    function wait(check, key) {
        setTimeout(function () {
            $.getJSON(check, { key: key }).done(function (running) {
                if (isNotice(running)) { show(running); } else if (running === true) { wait(check, key); } else { go(null); }
            }).fail(failed);
        }, 500);
    }

    $(document).on('click', actions, function (e) {
        e.preventDefault();
        var check = $(this).data('check');
        if (!check) { call({ url: $(this).attr('href'), type: 'get' }, null); return; }
        $.getJSON($(this).attr('href')).done(function (key) {
            if (isNotice(key)) { show(key); } else { wait(check, key); }
        }).fail(failed);
    });

    $(document).on('submit', actionForms, function (e) {
        if (e.isDefaultPrevented()) { return; }
        e.preventDefault();
        var form = $(this);
        call({ url: form.attr('action'), type: form.attr('method') || 'post', data: form.serialize() }, null);
    });

    $(function () {
        var kept = sessionStorage.getItem('elvodex-notice');
        if (kept) { sessionStorage.removeItem('elvodex-notice'); show(JSON.parse(kept)); }
        sessionStorage.setItem('elvodex-page', location.href);

        var tabs = $('ul.detail-tabs');
        if (tabs.length) {
            var panel = $('<div class="detail-tab-panel"/>').insertAfter(tabs);
            var open = function (a) {
                tabs.find('a').removeClass('selected');
                panel.load(a.addClass('selected').attr('href'));
                history.replaceState(null, '', '#' + a.attr('id'));
                sessionStorage.setItem('elvodex-page', location.href);
            };
            tabs.on('click', 'a.child-list', function (e) { e.preventDefault(); open($(this)); });
            var chosen = location.hash ? tabs.find('a.child-list').filter(function () { return '#' + this.id === location.hash; }) : $();
            if (chosen.length || tabs.find('a.child-list').length) { open(chosen.length ? chosen.first() : tabs.find('a.child-list').first()); }
        }
    });
})(jQuery);
