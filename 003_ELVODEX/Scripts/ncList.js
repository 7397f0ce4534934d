/* A list's pages, sort, search and saved layout (Views/Shared/_listPaging, under the list's table) through the lists controller:
   getHtml (the list as NCListJson: its rows for the page, sort and filters asked; SaveLayout saves it as the user's layout first),
   getFilterText, saveLayout and deleteLayout. getHtml takes a saved layout's sort and columns, so a sort of a list shown from a
   saved layout is saved in it: the user's own, else a new one of his. A full list's columns and filters (lists.fl) are chosen
   among layoutEditor/getListLayout's and saved so too, getHtml answering the header row with the rows (LoadTableDiv). */
$(function () {
    var bound = window.ncListBound;   // included again with a child list a page fetched: its handlers stand
    window.ncListBound = true;
    function tableOf(pager) {   // the table before it, or in the form before it (lists.fl's batch status change)
        var before = pager.prevAll('table.list-table, form').first();
        return before.is('table') ? before : before.find('table.list-table').first();
    }
    function post(url, data) { return $.ajax({ url: url, type: 'post', contentType: 'application/json', data: JSON.stringify(data) }); }
    function failed(pager, answer) {
        if (answer && answer.HTML === undefined && answer.Message !== undefined) { pager.find('.list-result').text(answer.Message); return true; }
        return false;
    }
    function marks(pager) {
        var sort = (pager.data('list').Sorts.Fields || [])[0] || {};
        tableOf(pager).find('th[data-property]').removeClass('sort-asc sort-desc')
            .filter(function () { return $(this).data('property') === sort.PropertyName; }).addClass(sort.Direction === 2 ? 'sort-desc' : 'sort-asc');
    }
    function show(pager, m, headers) {
        var list = pager.data('list'), table = tableOf(pager), body = table.find('tbody');
        var select = table.find('tr.list-header th').first().is(':not([data-property])'), name = body.find('input[type="checkbox"]').attr('name') || 'ncid';
        list.Pagings = { PageNumber: m.Pagings.PageNumber, RecordsPerPage: m.Pagings.RecordsPerPage, TotalRecords: m.Pagings.TotalRecords };
        list.Sorts = m.Sorts; list.Columns = m.Columns; list.SavedLayoutId = m.SavedLayoutId;
        if (headers) {   // LoadTableDiv: the header row (_listHeaders) and the rows (AditionalHTML)
            table.find('thead').html(m.HTML);
            if (select) { table.find('tr.list-header').prepend('<th></th>'); }
            body.html(m.AditionalHTML);
        } else { body.html(m.HTML); }
        if (select) {   // the rows' selection boxes (lists.fl's batch status change), as _listColumns draws them
            body.find('tr.list-row').each(function (i) {
                var row = (m.List || [])[i] || {};
                $(this).prepend($('<td/>').append($('<input type="checkbox" />').attr('name', name).val(row.DocNo || row.Id)));
            });
        }
        pager.find('.page-number').text(m.Pagings.PageNumber);
        pager.find('.page-count').text(m.Pagings.NumberOfPages);
        pager.find('.page-total').text(m.Pagings.TotalRecords);
        marks(pager);
    }
    function load(pager, save, headers) {
        var info = $.extend(true, {}, pager.data('list'), { LoadTableDiv: headers === true });
        if (save) {
            info.SaveLayout = true;
            if (pager.data('own-layout') !== true) { info.SavedLayoutId = 0; }
        }
        pager.find('.list-result').text('');
        return post(pager.data('get-html'), info).done(function (m) {
            if (failed(pager, m)) { return; }
            if (save) {
                own(pager);
                pager.data('list').SavedLayoutId = m.SavedLayoutId;
                // the layout saved leaves out the search (IsSaved false) and so does the list it answers: asked again with it
                if ($.grep(info.Filters.Fields, function (f) { return f.IsSaved === false; }).length > 0) { load(pager, false, headers); return; }
            }
            show(pager, m, headers);
        });
    }
    function own(pager) { pager.data('own-layout', true); pager.find('.layout-delete').prop('hidden', false); }
    function search(pager) {
        var list = pager.data('list'), term = $.trim(pager.find('.list-search').val());
        list.Filters.Fields = $.grep(list.Filters.Fields, function (f) { return !f.IsSearchBy; });
        if (term.length > 0) {
            list.Filters.Fields.push({ PropertyName: pager.data('search-by'), Operator: 12, FilterValueArray: term, IsSearchBy: true, IsSaved: false });   // ncLike, not kept in a layout
        }
        list.Pagings.PageNumber = 1;
        load(pager, false).done(function () { filterText(pager); });
    }
    function filterText(pager) {
        post(pager.data('filter-text'), pager.data('list')).done(function (text) { pager.find('.filter-text').text(failed(pager, text) ? '' : text); });
    }
    // a filter's row: its property, an operator of its data type (getFilterOpGrouping), its value: a reference's picked among its
    // record type's records (a document's statuses its type's own), a yes/no chosen, else typed. A date is filtered as a custom
    // date (DateMacro 25), which Filter.BuildFilter reads as "from,to", "from" or ",to": the operator gives the form
    var dates = [2, 10];   // DataTypeEnum ncDate, ncDatetime
    function dateValue(op, v) { return op === 3 || op === 5 ? ',' + v : op === 1 ? v + ',' + v : v; }   // less than (or equal), equal to
    function typedDate(op, v) { return op === 3 || op === 5 ? v.replace(/^,/, '') : op === 1 ? v.split(',')[0] : v; }
    function filterRow(box, option, field) {
        var type = +option.data('type'), source = option.data('source'), op = $('<select class="filter-op"/>');
        var value = source || type === 5 ? $('<select class="filter-value"/>') : $('<input type="text" class="filter-value"/>');
        var typed = field ? ($.inArray(type, dates) >= 0 ? typedDate(field.Operator, field.FilterValueArray || '') : field.FilterValueArray) : '';
        box.find('.list-filters').append($('<tr/>').attr('data-property', option.val()).data('type', type)
            .append($('<td/>').text(option.text()), $('<td/>').append(op), $('<td/>').append(value)));
        $.getJSON(box.data('filter-ops'), { id: type }).done(function (ops) {
            $.each($.isArray(ops) ? ops : [], function (i, o) { op.append($('<option/>').val(o.Value).text(o.Text)); });
            if (field) { op.val(String(field.Operator)); }
        });
        if (type === 5 && !source) { value.append($('<option value="true">Yes</option>'), $('<option value="false">No</option>')).val(typed || 'true'); }
        else if (source) {
            $.getJSON(box.data('values'), { id: source, typeId: source === 'DocStatus' ? box.closest('.list-paging').data('list').Type : 0 }).done(function (items) {
                $.each($.isArray(items) ? items : [], function (i, o) { value.append($('<option/>').val(o.Value).text(o.Text)); });
                if (field) { value.val(typed); }
            });
        } else { value.val(typed || ''); }
    }

    $('.list-paging').each(function () { marks($(this)); });
    if (bound) { return; }
    $(document).on('click', '.list-paging .page-previous, .list-paging .page-next', function (e) {
        e.preventDefault();
        var pager = $(this).closest('.list-paging'), pagings = pager.data('list').Pagings;
        var pages = Math.max(1, Math.ceil(pagings.TotalRecords / (pagings.RecordsPerPage || 1))), page = pagings.PageNumber + ($(this).hasClass('page-next') ? 1 : -1);
        if (page < 1 || page > pages) { return; }
        pagings.PageNumber = page;
        load(pager, false);
    });
    $(document).on('click', 'table.list-table th[data-property]', function () {
        var table = $(this).closest('table'), pager = table.nextAll('.list-paging').first();
        if (pager.length === 0) { pager = table.closest('form').nextAll('.list-paging').first(); }
        if (pager.length === 0 || !tableOf(pager).is(table)) { return; }
        var list = pager.data('list'), property = $(this).data('property'), sort = (list.Sorts.Fields || [])[0];
        var direction = sort && sort.PropertyName === property && sort.Direction !== 2 ? 2 : 1;   // SortDirEnum: Asc 1, Desc 2
        list.Sorts = { Fields: [{ PropertyName: property, Direction: direction }] };
        list.Pagings.PageNumber = 1;
        load(pager, list.SavedLayoutId !== 0);
    });
    $(document).on('click', '.list-paging .list-search-go', function (e) { e.preventDefault(); search($(this).closest('.list-paging')); });
    $(document).on('keydown', '.list-paging .list-search', function (e) {
        if (e.which === 13) { e.preventDefault(); search($(this).closest('.list-paging')); }
    });
    $(document).on('click', '.list-paging .layout-save', function (e) {
        e.preventDefault();
        var pager = $(this).closest('.list-paging'), info = $.extend(true, {}, pager.data('list'), { SavedLayoutId: 0 });
        post(pager.data('save-layout'), info).done(function (saved) {
            if (failed(pager, saved)) { return; }
            pager.data('list').SavedLayoutId = saved.SavedLayoutId;
            own(pager);
            pager.find('.list-result').text('Layout saved');
        });
    });
    $(document).on('click', '.list-paging .list-layout-open', function (e) {
        e.preventDefault();
        var pager = $(this).closest('.list-paging'), box = pager.find('.list-layout'), list = pager.data('list');
        $.getJSON(box.data('list-layout'), { id: list.Type, lt: list.LayoutType, pt: list.ParentType }).done(function (m) {
            if (failed(pager, m) || !m.UIElements) { return; }
            var filters = {};
            $.each(m.NCListModel.Filters.Fields, function (i, f) { filters[f.PropertyName] = f; });
            box.find('.columns-available').html(m.UIElements.AvailableSelects);
            box.find('.columns-shown').html(m.UIElements.SelectedColumns);
            box.find('.filter-fields').html(m.UIElements.FilterSelects);
            box.find('.list-filters').empty();
            box.find('.filter-fields option:selected').each(function () { filterRow(box, $(this), filters[this.value]); });
            box.prop('hidden', false);
        });
    });
    $(document).on('click', '.list-layout .column-add, .list-layout .column-remove', function (e) {
        e.preventDefault();
        var box = $(this).closest('.list-layout'), add = $(this).hasClass('column-add');
        box.find(add ? '.columns-available' : '.columns-shown').find('option:selected').prop('selected', false).appendTo(box.find(add ? '.columns-shown' : '.columns-available'));
    });
    $(document).on('change', '.list-layout .filter-fields', function () {
        var box = $(this).closest('.list-layout'), rows = box.find('.list-filters tr');
        $(this).find('option').each(function () {
            var property = this.value, row = rows.filter(function () { return $(this).attr('data-property') === property; });
            if (this.selected && row.length === 0) { filterRow(box, $(this)); }
            if (!this.selected) { row.remove(); }
        });
    });
    $(document).on('click', '.list-layout .list-layout-apply', function (e) {
        e.preventDefault();
        var pager = $(this).closest('.list-paging'), box = pager.find('.list-layout'), list = pager.data('list');
        list.Columns = box.find('.columns-shown option').map(function (i) { return { PropertyName: this.value, DisplayOrder: i + 1 }; }).get();
        list.Filters.Fields = $.grep(list.Filters.Fields, function (f) { return f.IsHidden || f.IsSearchBy; }).concat(box.find('.list-filters tr').map(function () {
            var row = $(this), type = row.data('type'), op = +row.find('.filter-op').val(), v = row.find('.filter-value').val() || '';
            var field = { PropertyName: row.attr('data-property'), FieldType: type, Operator: op, FilterValueArray: v };
            if ($.inArray(type, dates) >= 0) { field.DateMacro = 25; field.FilterValueArray = dateValue(op, v); }
            return field;
        }).get());
        list.Pagings.PageNumber = 1;
        load(pager, true, true).done(function () { filterText(pager); });
    });
    $(document).on('click', '.list-paging .layout-delete', function (e) {
        e.preventDefault();
        var pager = $(this).closest('.list-paging'), list = pager.data('list');
        post(pager.data('delete-layout'), { savedLayoutId: list.SavedLayoutId, recordType: list.Type, layoutType: list.LayoutType }).done(function (done) {
            if (failed(pager, done)) { return; }
            if (done === 1) { location.reload(); } else { pager.find('.list-result').text('Layout not deleted'); }
        });
    });
});
