/* A list's pages, sort, search and saved layout (Views/Shared/_listPaging, under the list's table) through the lists controller:
   getHtml (the list as NCListJson: its rows for the page, sort and filters asked; SaveLayout saves it as the user's layout first),
   getFilterText, saveLayout and deleteLayout. getHtml takes a saved layout's sort and columns, so a sort of a list shown from a
   saved layout is saved in it: the user's own, else a new one of his. */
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
    function show(pager, m) {
        var list = pager.data('list'), table = tableOf(pager), body = table.find('tbody');
        var select = table.find('tr.list-header th').first().is(':not([data-property])'), name = body.find('input[type="checkbox"]').attr('name') || 'ncid';
        list.Pagings = { PageNumber: m.Pagings.PageNumber, RecordsPerPage: m.Pagings.RecordsPerPage, TotalRecords: m.Pagings.TotalRecords };
        list.Sorts = m.Sorts; list.Columns = m.Columns; list.SavedLayoutId = m.SavedLayoutId;
        body.html(m.HTML);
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
    function load(pager, save) {
        var info = $.extend(true, {}, pager.data('list'), { LoadTableDiv: false });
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
                if ($.grep(info.Filters.Fields, function (f) { return f.IsSaved === false; }).length > 0) { load(pager, false); return; }
            }
            show(pager, m);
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
        load(pager, false).done(function () {
            post(pager.data('filter-text'), list).done(function (text) { pager.find('.filter-text').text(failed(pager, text) ? '' : text); });
        });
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
    $(document).on('click', '.list-paging .layout-delete', function (e) {
        e.preventDefault();
        var pager = $(this).closest('.list-paging'), list = pager.data('list');
        post(pager.data('delete-layout'), { savedLayoutId: list.SavedLayoutId, recordType: list.Type, layoutType: list.LayoutType }).done(function (done) {
            if (failed(pager, done)) { return; }
            if (done === 1) { location.reload(); } else { pager.find('.list-result').text('Layout not deleted'); }
        });
    });
});
