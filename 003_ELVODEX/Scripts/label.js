// The label designer (Views/label/Index): keeps the label's units (its fields and barcodes, with their place on the label:
// LabelDesign) as saveLabelConfig stores them, adds, moves and removes them by name, puts the label on a stock picked by name
// (label/getTemplateConfigUrl) or defined here (label/addTemplate), repeats it by a countable property of its record (those
// label/getOnlyCountableProps gives of the properties offered) and saves the label (the form's action).
$(function () {
    var page = $('#label-designer');
    if (!page.length) { return; }
    function field(name) { return page.find('input[name="' + name + '"]'); }
    var units = JSON.parse(field('modelEdit').val()), barcode = page.find('.label-kind option:last').val();

    function say(text) { page.find('.label-notice').text(text || ''); }
    function button(text, f) { return $('<button type="button"/>').text(text).click(f); }

    // each unit a row of its own: 25 points below the one before it
    function render() {
        var list = page.find('.label-fields').empty();
        $.each(units, function (i, u) {
            u.LabelDesign.Position.Y = 5 + 25 * i;
            var li = $('<li/>').attr('data-property', u.PropertyName).text(u.Caption + (String(u.Type) === barcode ? ' (barcode) ' : ' ')).appendTo(list);
            if (i > 0) { li.append(button('Up', function () { units.splice(i - 1, 0, units.splice(i, 1)[0]); render(); }), ' '); }
            li.append(button('Remove', function () { units.splice(i, 1); render(); }));
        });
    }

    page.find('.label-add').click(function () {
        var option = page.find('.label-property option:selected'), type = Number(page.find('.label-kind').val());
        units.push({
            Type: type, PropertyName: option.val(), Caption: option.text(), ShowLabel: true, Symbology: type === Number(barcode) ? '1' : undefined,
            LabelDesign: { Type: page.data('record-type'), Position: { X: 5, Y: 0 }, Size: { Width: 180, Height: type === Number(barcode) ? 40 : 20 }, Font: { font: 'Arial', size: '12px' } }
        });
        render();
    });

    // the stock picked: its sheet loaded (the one the save sends) and its labels shown
    var stock = page.find('.label-stock').change(function () {
        $.getJSON(page.data('stock'), { id: stock.val() }, function (data) {
            if (!data || typeof data.container !== 'string') { say(data && data.Message); return; }
            var sheet = JSON.parse(data.container);
            field('savedlabelsize').val(data.container);
            page.find('.label-sheet').text('(' + sheet.Rows + ' x ' + sheet.Columns + ' labels)');
        });
    });
    page.find('.label-add-stock').click(function () {
        var sheet = {};
        page.find('.label-new-stock input').each(function () { sheet[this.name] = this.value; });
        $.post(page.data('add-stock'), sheet).done(function (data) {
            if (!data || !data.id) { say(data && data.Message); return; }
            stock.append($('<option/>').val(data.id).text(data.name)).val(data.id).change();
        });
    });

    // the countable properties among those offered, the saved one chosen
    var repeat = page.find('.label-repeat-property'), offered = { rType: page.data('record-type') };
    page.find('.label-property option').each(function (i) { offered['du[' + i + '].Value'] = this.value; offered['du[' + i + '].Text'] = $(this).text(); });
    $.post(page.data('countable'), offered).done(function (data) {
        if (typeof data !== 'string') { say(data && data.Message); return; }
        $.each(JSON.parse(data) || [], function (i, p) { repeat.append($('<option/>').val(p.Value).text(p.Text)); });
        if (repeat.data('value')) { repeat.val(repeat.data('value')); }
    });

    page.submit(function (e) {
        e.preventDefault();
        var template = JSON.parse(field('labeltemplate').val());
        template.Name = page.find('.label-name').val();
        template.SavedLabelSizeId = { Id: Number(stock.val()), Name: stock.find('option:selected').text() };
        template.RepeatBasedOnProp = page.find('.label-repeat').prop('checked');
        template.PropertyToRepeat = template.RepeatBasedOnProp ? repeat.val() : null;
        $.post(page.attr('action'), { Id: field('Id').val(), labeltemplate: JSON.stringify(template), ModifiedDate: field('ModifiedDate').val(), modelEdit: JSON.stringify(units), savedlabelsize: field('savedlabelsize').val() })
            .done(function (data) {
                if (!data || !data.Id) { say(data && data.Message); return; }
                // a new label is designed further as saved (its own sheet added)
                if (String(field('Id').val()) === '0') { window.location = page.attr('action').replace(/saveLabelConfig$/, '') + '?id=' + data.Id; return; }
                field('ModifiedDate').val(data.ModifiedDate);
                say('The label is saved.');
            });
    });
    render();
});
