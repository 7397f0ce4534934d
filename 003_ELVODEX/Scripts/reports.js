/* The report pages (Views/reports). The designer (CustomizeReport) keeps the report (NCReport) the reports actions answer:
   each form posts it in its "model" field with the form's choice, and the report answered (addColumn and the table actions:
   AddRemoveColumnsResults.Model, a JSON text; addFilter and the others: the report itself) is put back into every form and
   listed. A filter's operator and value are set on the report as the user types them. Preview stores the report for the
   viewer (ViewReport by its key), which is shown under the designer; a save answers the report's id and opens the list.
   The viewer's rows open their details (ViewDetails answers the key of the details report). */
$(function () {
    var designer = $('.report-designer'), model = null;

    function notice(text) { designer.find('.report-notice').text(text || ''); }

    function option(value, text) { return $('<option>').val(value).text(text); }

    function propertyName(sourceKey, property) {
        var o = designer.find('.report-properties option').filter(function () { return $(this).data('source') == sourceKey && this.value == property; });
        return o.length ? o.first().text() : property;
    }

    function table(key) {
        var t = $.grep(model.DataSources, function (d) { return d.SourceKey + '?' + d.JoinKey == key; })[0];
        return t ? t.TableAliasDisplay : key;
    }

    function fieldName(f) { return table(f.ReportDataSourceKey) + ' - ' + propertyName(f.ReportDataSourceKey.split('?')[0], f.PropertyName); }

    // the report's tables, columns, sections, filters and sorts, listed and offered by the forms' choices
    function show() {
        designer.find('input[name="model"]').val(JSON.stringify(model));
        var tables = designer.find('.report-tables').empty(), tableChoice = designer.find('.report-table-choice').empty();
        $.each(model.DataSources, function (i, d) {
            tables.append($('<li>').text(d.TableAliasDisplay));
            tableChoice.append(option(d.SourceKey + '?' + d.JoinKey, d.TableAliasDisplay));
        });
        var columns = designer.find('.report-columns').empty(), columnChoice = designer.find('.report-column-choice').empty();
        var sectionChoice = designer.find('.report-section-choice').empty().append(option('', '(no section)'), option('*', '(a section of its own)'));
        $.each(model.Columns, function (i, c) {
            var name = fieldName(c);
            columns.append($('<li>').text(name + (c.IsSection ? ' (section)' : c.SectionKey ? ' (in a section)' : '')));
            columnChoice.append(option(c.Key, name));
            if (c.IsSection) { sectionChoice.append(option(c.Key, name)); }
        });
        var filters = designer.find('.report-filters').empty(), operators = designer.find('.report-operators option');
        $.each(model.Filters.Fields, function (i, f) {
            var op = $('<select>').append(operators.clone()).val(String(f.Operator)).change(function () { f.Operator = +this.value; show(); });
            var value = $('<input type="text">').val(f.FilterValueArray || '').change(function () { f.FilterValueArray = this.value; show(); });
            filters.append($('<li>').text(fieldName(f) + ' ').append(op, ' ', value));
        });
        var sorts = designer.find('.report-sorts').empty(), sortChoice = designer.find('.report-sort-choice').empty();
        $.each(model.Sorts.Fields, function (i, s) {
            sorts.append($('<li>').text(fieldName(s)));
            sortChoice.append(option(s.Key, fieldName(s)));
        });
        tableChoice.change();
    }

    // the columns offered are those of the table chosen
    designer.on('change', '.report-table-choice', function () {
        var source = (this.value || '').split('?')[0], props = $(this).closest('form').find('.report-property-choice').empty();
        designer.find('.report-properties option').filter(function () { return $(this).data('source') == source; }).clone().appendTo(props);
    });

    designer.on('submit', 'form.report-form', function (e) {
        e.preventDefault();
        var form = $(this), action = form.attr('action'), section = form.find('.report-section-choice');
        if (section.val() == '*') { section.find('option[value="*"]').val(form.find('.report-column-choice').val()); }
        var data = form.serialize();
        if (section.length) { section.find('option').eq(1).val('*'); }
        $.post(action, data).done(function (answer) {
            if (answer && answer.Message !== undefined && answer.Identifier === undefined) { notice(answer.Message); return; }
            notice('');
            if (/\/saveReport$/i.test(action)) { window.location = designer.data('list'); return; }
            if (/\/preview$/i.test(action)) {
                designer.find('.report-preview').load(designer.data('view') + '?key=' + encodeURIComponent(model.Identifier[2]) + ' .report-view');
                return;
            }
            model = answer.Model ? JSON.parse(answer.Model) : answer;
            show();
        }).fail(function (x) { notice(x.status + ' ' + x.statusText); });
    });

    if (designer.length) {
        model = JSON.parse(designer.find('input[name="model"]').first().val());
        show();
    }

    // the viewer: a row's details are the report's records of its values
    $('.report-view').on('click', '.report-details', function (e) {
        e.preventDefault();
        var view = $(e.delegateTarget), row = $(this).closest('tr'), filters = [];
        row.find('td[data-key]').each(function () { filters.push({ Key: $(this).data('key'), FilterValueArray: $(this).data('value') }); });
        $.post(view.data('details'), { newFilters: JSON.stringify(filters), detailsreportid: view.data('id'), model: view.find('input[name="model"]').val() }).done(function (answer) {
            if (typeof answer === 'string') { window.location = view.data('view') + '?key=' + encodeURIComponent(answer); }
            else { view.find('.report-notice').text(answer.Message); }
        });
    });
});
