// The form template designer (Views/formTemplate/Index): keeps the template's layout (FormObjectModel as JSON); its look set
// in the layout's FormContainer with the preview's styles as the editor actions answer them (colorEditor, fontEditor, ...),
// its fields taken off or put on their subsection through editProperty, which answers the changed layout; saved by saveFormConfig
// (the form's action, posted with the template and the layout as they stand).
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

    // the fields of each subsection: those it prints, each to be taken off, and those it may print, to be put on
    function isProperty(u) { return u.PropertyName && u.$type && u.$type.indexOf('FenneNix.DisplayProperty,') === 0; }
    function change(section, sub, name, on) {
        $.post(page.data('edit-property'), {
            modelEdit: JSON.stringify(model), propertyUnits: page.find('.property-units').val(), sectionType: section.Type, subsectionType: sub.Type,
            recordType: page.data('record-type'), propertyName: name, isChecked: on
        }).done(function (data) {
            if (data && data.modelEdit) { model = JSON.parse(data.modelEdit); renderSections(); say(''); } else { say(data && data.Message); }
        });
    }
    function renderSections() {
        var box = page.find('.form-sections').empty();
        $.each(model.Sections || [], function (i, section) {
            var part = $('<div class="form-section"/>').append($('<h4/>').text(names.sections[section.Type])).appendTo(box);
            $.each(section.SubSections || [], function (j, sub) {
                var props = $.grep(sub.DisplayUnitsList || [], isProperty);
                if (!props.length) { return; }
                var div = $('<div class="form-subsection"/>').attr('data-type', sub.Type).append($('<h5/>').text(sub.Caption || names.subsections[sub.Type])).appendTo(part);
                var list = $('<ul/>').appendTo(div), add = $('<select/>');
                $.each(props, function (k, u) {
                    if (u.IsUsed) {
                        $('<li/>').attr('data-property', u.PropertyName).text((u.Caption || u.PropertyName) + ' ')
                            .append(button('Remove', function () { change(section, sub, u.PropertyName, false); })).appendTo(list);
                    } else {
                        add.append($('<option/>').val(u.PropertyName).text(u.Caption || u.PropertyName));
                    }
                });
                if (add.children().length) {
                    $('<p/>').append('Add ', add, ' ', button('Add', function () { change(section, sub, add.val(), true); })).appendTo(div);
                }
            });
        });
    }

    page.submit(function (e) {
        e.preventDefault();
        var template = JSON.parse(field('formtemplate').val());
        template.Name = page.find('.template-name').val();
        $.post(page.attr('action'), { Id: field('Id').val(), formtemplate: JSON.stringify(template), ModifiedDate: field('ModifiedDate').val(), modelEdit: JSON.stringify(model) })
            .done(function (data) {
                if (!data || !data.FormId) { say(data && data.Message); return; }
                template.Id = data.FormId;
                field('Id').val(data.FormId);
                field('formtemplate').val(JSON.stringify(template));
                field('ModifiedDate').val(data.ModifiedDate);
                say('The template is saved.');
            });
    });

    $.post(page.data('css'), { formContainer: JSON.stringify(model.FormContainer) }).done(function (data) { if (typeof data === 'string') { style(data); } });
    renderSections();
});
