// The form template designer (Views/formTemplate/Index): keeps the template's layout (FormObjectModel as JSON); its look set
// in the layout's FormContainer with the preview's styles as the editor actions answer them (colorEditor, fontEditor, ...),
// its fields taken off or put on their subsection through editProperty, which answers the changed layout, and moved through
// reorderPropertiesToPreview; the details under each line, a line filter (saveFilters) and a custom message (utils' Encode and
// DecodeCustomMessage) kept in it too; saved by saveFormConfig (the form's action, posted with the template and the layout as they stand).
$(function () {
    var page = $('#form-designer');
    if (!page.length) { return; }
    function field(name) { return page.find('input[name="' + name + '"]'); }
    var model = JSON.parse(field('modelEdit').val()), names = page.data('names'), css = '';

    function say(text) { page.find('.form-notice').text(text || ''); }
    function button(text, f) { return $('<button type="button"/>').text(text).click(f); }
    function get(path) { return path.split('.').reduce(function (o, k) { return o && o[k]; }, model.FormContainer); }
    function set(path, value) {
        var keys = path.split('.'), o = model.FormContainer;
        for (var i = 0; i < keys.length - 1; i++) { o = o[keys[i]]; }
        o[keys[keys.length - 1]] = value;
    }
    function style(text) {
        css = text;
        page.find('.form-preview style').text(text);
        page.find('.form-preview h1').text(model.FormContainer.Title || '');
    }

    // the look: each input shows the layout's value; a change sets it and asks its editor for the preview's styles
    page.find('[data-prop]').each(function () {
        var input = $(this), value = get(input.data('prop'));
        if (input.is(':checkbox')) { input.prop('checked', !!value); } else { input.val(value); }
    }).change(function () {
        var input = $(this), checkbox = input.is(':checkbox'), number = input.is('[type=number]') || input.is('select');
        set(input.data('prop'), checkbox ? this.checked : number ? Number(input.val()) : input.val());
        if (!input.data('editor')) { style(css); return; }
        $.post(page.data(input.data('editor')), { modelEdit: JSON.stringify(model), propertyName: input.data('name'), css: css, value: checkbox ? String(this.checked) : input.val() })
            .done(function (data) { if (typeof data === 'string') { style(data); } else { say(data && data.Message); } });
    });

    // the actions answer the layout whole: each change waits for the one before it to answer, then works on the layout that left
    var pending = $.when();
    function queue(step) { pending = pending.then(step, step); }

    // the fields of each subsection: those it prints, in the order it prints them, each to be moved or taken off, and those it may print, to be put on
    function isProperty(u) { return u.PropertyName && u.$type && u.$type.indexOf('FenneNix.DisplayProperty,') === 0; }
    function swap(used, name, by) {   // the used units with the named one moved by one place, or nothing when it can't move
        var i = $.inArray(name, $.map(used, function (u) { return u.PropertyName; })), j = i + by, order = used.slice();
        if (j < 0 || j >= used.length) { return null; }
        order[i] = used[j]; order[j] = used[i];
        return order;
    }
    function move(sectionType, subType, name, by) {
        queue(function () {
            var section = $.grep(model.Sections, function (s) { return s.Type === sectionType; })[0], units = $.grep(section.SubSections, function (u) { return u.Type === subType; })[0].DisplayUnitsList;
            var used = $.grep(units, function (u) { return isProperty(u) && u.IsUsed; }), order = swap(used, name, by), n = 1;
            if (!order) { return; }
            $.each($.map(used, function (u) { return $.inArray(u, units); }), function (k, at) { units[at] = order[k]; });
            $.each(units, function (k, u) { if (isProperty(u)) { u.Row = u.DisplayOrderToFormEdit = n++; } });
            return $.post(page.data('reorder'), { modelEdit: JSON.stringify(model), propertyUnits: page.find('.property-units').val(), sectionType: sectionType, recordType: page.data('record-type') })
                .done(function (data) { if (data && data.modelEdit) { model = JSON.parse(data.modelEdit); say(''); } else { say(data && data.Message); } renderSections(); });
        });
    }
    function change(section, sub, name, on) {
        queue(function () {
            return $.post(page.data('edit-property'), {
                modelEdit: JSON.stringify(model), propertyUnits: page.find('.property-units').val(), sectionType: section.Type, subsectionType: sub.Type,
                recordType: page.data('record-type'), propertyName: name, isChecked: on
            }).done(function (data) {
                if (data && data.modelEdit) { model = JSON.parse(data.modelEdit); renderSections(); say(''); } else { say(data && data.Message); }
            });
        });
    }
    // a list of fields: those used, in their order, each to be moved (move(name, by)) or taken off (use(name, false)), and the others to be put on
    function fieldList(box, units, move, use) {
        var list = $('<ul/>').appendTo(box), add = $('<select/>');
        $.each(units, function (k, u) {
            if (u.IsUsed) {
                $('<li/>').attr('data-property', u.PropertyName).text((u.Caption || u.PropertyName) + ' ')
                    .append(button('Up', function () { move(u.PropertyName, -1); }), ' ', button('Down', function () { move(u.PropertyName, 1); }), ' ',
                        button('Remove', function () { use(u.PropertyName, false); })).appendTo(list);
            } else {
                add.append($('<option/>').val(u.PropertyName).text(u.Caption || u.PropertyName));
            }
        });
        if (add.children().length) {
            $('<p/>').append('Add ', add, ' ', button('Add', function () { use(add.val(), true); })).appendTo(box);
        }
    }
    function renderSections() {
        var box = page.find('.form-sections').empty();
        $.each(model.Sections || [], function (i, section) {
            var part = $('<div class="form-section"/>').append($('<h4/>').text(names.sections[section.Type])).appendTo(box);
            $.each(section.SubSections || [], function (j, sub) {
                var props = $.grep(sub.DisplayUnitsList || [], isProperty);
                if (!props.length) { return; }
                var div = $('<div class="form-subsection"/>').attr('data-type', sub.Type).append($('<h5/>').text(sub.Caption || names.subsections[sub.Type])).appendTo(part);
                fieldList(div, props, function (name, by) { move(section.Type, sub.Type, name, by); }, function (name, on) { change(section, sub, name, on); });
            });
        });
    }

    // the details printed under each line: their kind (DisplayDetailsLineItemsEnum) picked asks getPropertieUnitsHtmlForDetailsOptions for
    // its fields; a field put on or taken off through add_remove_props_FromDetailsOptions, moved through reorderPropertiesLineItemsDetailsPropToPreview
    function detailsAnswer(data) {
        if (data && data.dOp) { model.DetailsOption = data.dOp; } else if (data && data.properties) { model.DetailsOption.DisplayUnits = data.properties; } else { say(data && data.Message); return; }
        say('');
        renderDetails();
    }
    function useDetail(name, on) {
        queue(function () {
            return $.post(page.data('details-use'), { dOptions: JSON.stringify(model.DetailsOption), propertyname: name, val: on, rType: page.data('record-type') }).done(detailsAnswer);
        });
    }
    function moveDetail(name, by) {
        queue(function () {
            var units = model.DetailsOption.DisplayUnits, order = swap($.grep(units, function (u) { return u.IsUsed; }), name, by);
            if (!order) { return; }
            order = order.concat($.grep(units, function (u) { return !u.IsUsed; }));
            return $.post(page.data('details-order'), { neworder: JSON.stringify($.map(order, function (u) { return { propertyname: u.PropertyName }; })), dOptions: JSON.stringify(model.DetailsOption), rType: page.data('record-type') })
                .done(detailsAnswer);
        });
    }
    function renderDetails() {
        fieldList(page.find('.details-fields').empty(), model.DetailsOption.DisplayUnits || [], moveDetail, useDetail);
    }
    page.find('.details-type').change(function () {
        var type = $(this).val();
        queue(function () {
            return $.post(page.data('details'), { rType: page.data('record-type'), detailOption: JSON.stringify(model.DetailsOption), modelEdit: JSON.stringify(model), detailType: type, isOnLoadPage: false })
                .done(detailsAnswer);
        });
    });

    // the lines printed: those whose field matches the filter saveFilters keeps in the layout, or all of them
    function showFilter() {
        var f = model.Filters && model.Filters.Fields && model.Filters.Fields[0], shown = page.find('.filter-shown');
        if (!f) { shown.text('All lines are printed.'); return; }
        page.find('.filter-field').val(f.PropertyName);
        page.find('.filter-operator').val(String(f.Operator));
        page.find('.filter-value').val(f.FilterValueArray);
        shown.text('Printed: the lines whose ' + page.find('.filter-field option:selected').text() + ' ' + page.find('.filter-operator option:selected').text() + ' ' + (f.FilterValueArray || ''));
    }
    function filter(fields) {
        queue(function () {
            return $.post(page.data('filters'), { info: JSON.stringify({ Filters: { Fields: fields, FilterLogic: '' } }), modelEdit: JSON.stringify(model) }).done(function (data) {
                if (data && data.modelEdit) { model = JSON.parse(data.modelEdit); showFilter(); say(''); } else { say(data && data.Message); }
            });
        });
    }
    $.each(model.Sections || [], function (i, section) {
        $.each(section.SubSections || [], function (j, sub) {
            if (!$.grep(sub.DisplayUnitsList || [], function (u) { return u.$type && u.$type.indexOf('FenneNix.DisplayItemsGrid,') === 0; }).length) { return; }
            $.each($.grep(sub.DisplayUnitsList, isProperty), function (k, u) { page.find('.filter-field').append($('<option/>').val(u.PropertyName).text(u.Caption || u.PropertyName)); });
        });
    });
    page.find('.filter-set').click(function () {
        filter([{ PropertyName: page.find('.filter-field').val(), Operator: Number(page.find('.filter-operator').val()), FilterValueArray: page.find('.filter-value').val() }]);
    });
    page.find('.filter-clear').click(function () { filter([]); });

    // the custom message printed after the footer (its instructions): kept in the footer section as EncodeCustomMessage answers it, shown decoded
    function footer() { return $.grep(model.Sections || [], function (s) { return names.sections[s.Type] === 'Footer'; })[0]; }
    if (footer() && footer().CustomMessageFooter) {
        $.post(page.data('decode'), { message: footer().CustomMessageFooter }).done(function (data) {
            if (data && data.decodedString !== undefined) { page.find('.custom-message').val(data.decodedString); } else { say(data && data.Message); }
        });
    }
    page.find('.custom-message').change(function () {
        var text = $(this).val();
        queue(function () {
            if (!text) { footer().CustomMessageFooter = null; return; }
            return $.post(page.data('encode'), { message: text }).done(function (data) {
                if (data && data.encodedString !== undefined) { footer().CustomMessageFooter = data.encodedString; say(''); } else { say(data && data.Message); }
            });
        });
    });

    page.submit(function (e) {
        e.preventDefault();
        var template = JSON.parse(field('formtemplate').val());
        template.Name = page.find('.template-name').val();
        queue(function () { return save(template); });
    });
    function save(template) {
        return $.post(page.attr('action'), { Id: field('Id').val(), formtemplate: JSON.stringify(template), ModifiedDate: field('ModifiedDate').val(), modelEdit: JSON.stringify(model) })
            .done(function (data) {
                if (!data || !data.FormId) { say(data && data.Message); return; }
                template.Id = data.FormId;
                field('Id').val(data.FormId);
                field('formtemplate').val(JSON.stringify(template));
                field('ModifiedDate').val(data.ModifiedDate);
                say('The template is saved.');
            });
    }

    $.post(page.data('css'), { formContainer: JSON.stringify(model.FormContainer) }).done(function (data) { if (typeof data === 'string') { style(data); } });
    renderSections();
    renderDetails();
    showFilter();
});
