// A record's rows in its editor (Views/Shared/_EditorRows): keeps the rows as the form's SelectionsJson, the JSON list
// GenericEditorModel.SaveData reads back. Each row is laid out by the table's columns (th data-property, data-kind: text,
// number, bool, enum, ref picked by name through lists/autocompleteLookup, shown), added (as the row type's own new row,
// data-new), changed and removed; what a row holds beyond its columns (its Id, its link to the record) stays as loaded.
$(function () {
    $('.editor-rows').each(function () {
        var box = $(this), field = box.find('input[name=SelectionsJson]'), table = box.find('table');
        var rows = JSON.parse(field.val() || '[]'), columns = table.find('th[data-property]').map(function () { return $(this).data(); }).get();

        function keep() { field.val(JSON.stringify(rows)); }

        // a picked record's value shown in its row (a member tax's rate), read from the record (profile/g)
        function fill(row, tr, ref) {
            $.each(columns, function (c, col) {
                if (col.from !== ref || !row[ref] || !row[ref].Id) { return; }
                $.getJSON(box.data('record'), { type: col.fromType, id: row[ref].Id }, function (record) {
                    if (record && col.field in record) { row[col.property] = record[col.field]; tr.find('td').eq(c).find('span').text(record[col.field]); keep(); }
                });
            });
        }

        function cell(row, col, tr) {
            var value = row[col.property], input;
            if (col.kind === 'bool') {
                input = $('<input type="checkbox"/>').prop('checked', !!value).change(function () { row[col.property] = this.checked; keep(); });
            } else if (col.kind === 'enum') {
                input = $('<select/>');
                $.each(col.choices || [], function (i, o) { input.append($('<option/>').val(o.Value).text(o.Text)); });
                input.val(String(value || 0)).change(function () { row[col.property] = Number(this.value); keep(); });
            } else if (col.kind === 'ref') {
                var list = $('<datalist/>').attr('id', 'rows-' + col.property + '-' + Math.random().toString(36).slice(2));
                input = $('<input type="text" autocomplete="off" size="20"/>').attr('list', list.attr('id')).val(value ? value.Name : '').on('input', function () {
                    var box2 = this, picked = list.find('option').filter(function () { return this.value === box2.value; }).first();
                    row[col.property] = picked.length ? { Id: Number(picked.data('id')), Name: picked.val() } : null;
                    keep();
                    if (picked.length) { fill(row, tr, col.property); return; }
                    $.getJSON(box.data('lookup'), { recordsPerPage: 10, recordType: col.recordType, searchTerm: box2.value }, function (answer) {
                        list.empty();
                        $.each($.isArray(answer) ? answer : [], function (i, a) { list.append($('<option/>').val(a.label).attr('data-id', a.value)); });
                    });
                });
                return $('<td/>').append(input.attr('data-property', col.property), list);
            } else if (col.kind === 'shown') {
                return $('<td/>').append($('<span/>').text(value == null ? '' : value));
            } else {
                input = $('<input type="text"/>').attr('size', col.kind === 'number' ? 8 : 20).val(value == null ? '' : value).on('input', function () {
                    row[col.property] = col.kind === 'number' ? (Number(this.value) || 0) : this.value;
                    keep();
                });
            }
            return $('<td/>').append(input.attr('data-property', col.property));
        }

        function render() {
            table.find('tr.editor-row').remove();
            $.each(rows, function (i, row) {
                var tr = $('<tr class="editor-row"/>').appendTo(table);
                $.each(columns, function (c, col) { tr.append(cell(row, col, tr)); });
                tr.append($('<td/>').append($('<button type="button" class="editor-rows-remove"/>').text('Remove').click(function () {
                    rows.splice($.inArray(row, rows), 1); keep(); render();
                })));
            });
            keep();
        }

        box.find('.editor-rows-add').click(function () {
            rows.push($.extend(true, {}, box.data('new')));
            render();
            table.find('tr.editor-row:last :input:first').focus();
        });
        render();
    });
});
