// The layout editor's page (Views/layoutEditor/Edit): keeps the layout the editor's actions answer (LayoutEditor as JSON), shows
// its containers, tabs and units by name, and posts it back with the user's choice to the action of each change.
$(function () {
    var page = $('#layout-editor'), view = page.find('.layout-view'), notice = page.find('.layout-notice');
    var model = JSON.parse($('#layout-model').val());

    function isType(o, name) { return o && o.$type && o.$type.indexOf('FenneNix.' + name + ',') === 0; }
    function byOrder(a, b) { return a.DisplayOrder - b.DisplayOrder; }
    function say(text) { notice.text(text || ''); }

    // the name a unit is shown by: its property's caption (the layout's DisplayUnits), a list's record type, a label's caption
    function unitName(u) {
        var name = u.PropertyName;
        $.each(model.DisplayUnits, function (i, d) { if (name && d.PropertyName === name && d.Caption) { name = d.Caption; return false; } });
        if (isType(u, 'DisplayGrid')) { return 'List of ' + (page.data('lists')[u.RecordType] || u.RecordType); }
        return name || u.Caption || '';
    }

    // the properties the model offers a container: on a form those it does not use, on a details page those no container places
    function offered() {
        var placed = {};
        eachContainer(function (c) { $.each(c.DisplayUnits || [], function (i, u) { if (u.PropertyName) { placed[u.PropertyName] = true; } }); });
        return $.grep(model.DisplayUnits, function (d) {
            return (isType(d, 'DisplayProperty') || isType(d, 'DisplayComposite')) && (model.LayoutType === 3 ? !placed[d.PropertyName] : !d.IsUsed);
        });
    }

    function eachContainer(f) {
        $.each(model.DisplayContainers, function (i, c) {
            if (c.Tabs) { $.each(c.Tabs, function (j, t) { $.each(t.PropertiesContainers || [], function (k, p) { f(p); }); }); } else { f(c); }
        });
    }

    // posts the layout with the fields to an action; its answer is the changed layout (a string, or { editor: ... }) or a notice
    function call(action, fields) {
        fields.model = JSON.stringify(model);
        say('');
        return $.post(page.data(action), fields).done(function (data) {
            var editor = typeof data === 'string' ? data : data && data.editor;
            if (editor) { model = JSON.parse(editor); render(); } else if (data && data.Message) { say(data.Message); }
        }).fail(function (x) { say(x.status + ' ' + x.statusText); });
    }

    function button(text, f) { return $('<button type="button"/>').text(text).click(f); }

    function renderContainer(c, into, title) {
        var box = $('<div class="layout-container"/>').attr('data-key', c.Key).appendTo(into), cols = $('<select/>');
        for (var n = 1; n <= 4; n++) { cols.append($('<option/>').val(n).text(n + (n === 1 ? ' column' : ' columns'))); }
        cols.val(Math.max(c.Columns || 2, 1));
        $('<h4/>').text(title).append(' ', cols, ' ', button('Set columns', function () { call('edit-container', { key: c.Key, col: cols.val() }); }),
            ' ', button('Delete container', function () { call('delete-container', { key: c.Key }); })).appendTo(box);
        var list = $('<ul class="layout-units"/>').appendTo(box);
        $.each((c.DisplayUnits || []).slice().sort(function (a, b) { return a.Row - b.Row || a.Column - b.Column; }), function (i, u) {
            var li = $('<li/>').attr('data-property', u.PropertyName || '').text(unitName(u) + ' (column ' + u.Column + ', row ' + u.Row + ') ').appendTo(list);
            if (u.Row > 1) { li.append(button('Up', function () { call('move-unit', { key: c.Key, col: u.Column, row: u.Row, new_index: u.Row - 2 }); })); }
            li.append(' ', button('Remove', function () { call('remove-unit', { key: c.Key, col: u.Column, row: u.Row }); }));
        });
        var props = $('<select class="layout-property"/>'), col = $('<select/>');
        $.each(offered(), function (i, d) { props.append($('<option/>').val(d.PropertyName).attr('data-type', isType(d, 'DisplayComposite') ? 1 : 0).text(d.Caption || d.PropertyName)); });
        for (var k = 1; k <= Math.max(c.Columns || 2, 1); k++) { col.append($('<option/>').val(k).text('column ' + k)); }
        if (props.children().length) {
            $('<p/>').append('Add ', props, ' in ', col, ' ', button('Add', function () {
                call('add-unit', { key: c.Key, col: col.val(), propertyName: props.val(), type: props.find(':selected').data('type') });
            })).appendTo(box);
        }
    }

    function renderTabs(tc, into) {
        var box = $('<div class="layout-tabs"/>').attr('data-key', tc.Key).appendTo(into), tabs = tc.Tabs.slice().sort(byOrder);
        $('<h4/>').text('Tabs').appendTo(box);
        $.each(tabs, function (i, t) {
            var tab = $('<div class="layout-tab"/>').attr('data-key', t.Key).appendTo(box), caption = $('<input type="text"/>').val(t.CustomCaption || t.Caption);
            var visible = $('<input type="checkbox"/>').prop('checked', t.IsVisible);
            var head = $('<h5/>').text((t.CustomCaption || t.Caption) + (t.IsVisible ? '' : ' (hidden)') + ' ').appendTo(tab);
            if (i > 0) {
                head.append(button('Move up', function () {
                    var order = $.map(tabs, function (o, j) { return { id: o.Id, order: j === i ? i : j === i - 1 ? i + 1 : j + 1 }; });
                    call('reorder-tab', { key: tc.Key, order: JSON.stringify(order) });
                }), ' ');
            }
            head.append(button('Delete tab', function () { call('delete-tab', { key: t.Key }); }));
            $('<p/>').append('Caption ', caption, ' ', $('<label/>').append(visible, ' visible'), ' ',
                button('Change tab', function () { call('edit-tab', { key: t.Key, caption: caption.val(), isvisible: visible.prop('checked') }); }),
                ' ', button('Add a container', function () { call('add-container', { key: t.Key, col: 2 }); })).appendTo(tab);
            $.each((t.PropertiesContainers || []).slice().sort(byOrder), function (j, p) { renderContainer(p, tab, 'Container ' + (j + 1)); });
        });
        var name = $('<input type="text" class="layout-tab-caption"/>');
        $('<p/>').append('New tab ', name, ' ', button('Add tab', function () { call('add-tab', { key: tc.Key, customcaption: name.val(), isvisible: true }); })).appendTo(box);
    }

    function render() {
        view.empty();
        $.each(model.DisplayContainers.slice().sort(byOrder), function (i, c) {
            if (c.Tabs) { renderTabs(c, view); } else { renderContainer(c, view, 'Container ' + (i + 1)); }
        });
    }

    page.find('.layout-add-container').click(function () { call('add-container', { key: '', col: 2 }); });
    page.find('.layout-save').click(function () {
        say('');
        $.post(page.data('save'), { model: JSON.stringify(model) }).done(function (data) {
            say(typeof data === 'number' ? 'The layout is saved.' : data && data.Message);
        }).fail(function (x) { say(x.status + ' ' + x.statusText); });
    });
    render();
});
