/*
 * Serves the application's list screens over ASP.NET MVC. It covers full and partial list views,
 * JSON refreshes of list data with rendered HTML, autocomplete lookups, saved layouts, row edits
 * and deletes, batch status changes, printing and CSV export. Most actions follow the same path:
 * resolve a RecordTypeEnum from the request, get the matching list model from ListModelHelper,
 * load its parameters and then its data, and pass it to a view or to Json. Each action wraps its
 * main work in try/catch, logs the exception and builds a Notification. Page actions save that
 * notification in session and redirect to the notification controller; JSON actions return it in
 * place of the data. Autocomplete lookups build a hidden Filter from the session restrictions, the
 * search term and the parent record type, then ask the record service for one sorted page.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Filter = FenneNix.Filter;
using FenneNix;
using Resources;
using System.Collections;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ValidationErrors = FenneNix.Resources.ValidationErrors;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Controller for list pages. The RenderPartialViewToString calls that put rendered partial
    /// views inside JSON replies come through the base type RenderToStringController, since this
    /// class body does not declare them.
    /// </summary>
    public class listsController : RenderToStringController
    {
        /// <summary>
        /// Renders the public list landing page with a new AppPageModel. If building that model
        /// throws, the error is logged and the user is redirected to the notification page through
        /// a session key instead of getting the view.
        /// </summary>
        public ActionResult Index()
        {
            Notification notification = null;
            AppPageModel model = null;
            try
            {
                // Construction sits inside the try because AppPageModel can throw while it is
                // being built, and that case must turn into a notification.
                model = new AppPageModel { MenuId = 2 };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // A notification is set only when the try block failed, so a non-null value means
            // there is no usable model to render.
            if (notification != null)
                return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notification) });
            else
                return View(model);
        }

        /// <summary>
        /// Returns a partial list for the record type named by id, using profile list parameters
        /// rather than the default or saved layout ones. The nested try blocks split failures: the
        /// outer catch handles a bad id from GetRecordType and reports InvalidRecordType, while the
        /// inner catch reports the real exception from building or loading the model. Errors come
        /// back as the notification partial view, not a redirect, because the response is a partial
        /// result.
        /// </summary>
        public PartialViewResult ProfileList(string id)
        {
            INCList model = null;
            RecordTypeEnum type;
            Notification notification = null;
            try
            {
                type = DataServiceHelper.GetRecordType(id);
                try
                {
                    model = ListModelHelper.GetListModel(type);
                    // Parameters are loaded before LoadListData, the same order that fl,
                    // childList, printList and exportListToCSV follow.
                    model.LoadProfileListParameters();
                    model.LoadListData();
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                    // Layout is set to None so the notification partial is returned without the
                    // public page layout.
                    notification.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                // The original exception is only logged; the user sees the generic
                // InvalidRecordType message for any failure in GetRecordType.
                notification = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notification });
            else
                return PartialView(model);
        }

        /// <summary>
        /// Full list page for a record type. The type comes from id, or, when routing gives no id,
        /// from the first of several alternate request keys. A non-zero savedId applies a stored
        /// layout, and a non-empty filter narrows the list further. Failures redirect to the
        /// notification page.
        /// </summary>
        public ActionResult fl(string id, int? savedId, string filter = "")
        {
            // The value providers are probed in the listed order and the first key that has a
            // value wins. For example, a request carrying both type=A and key=B yields B, because
            // key is checked first. If no key is present, id stays null and is passed to
            // GetRecordType unchanged.
            id = id ?? new[] { "key", "listType", "lookupObjectType", "recType", "recordType", "type", "typeName", "y" }.Select(k => ValueProvider.GetValue(k)).Where(v => v != null).Select(v => v.AttemptedValue).FirstOrDefault();
            INCList model = null;
            RecordTypeEnum type;
            Notification notification = null;
            try
            {
                type = DataServiceHelper.GetRecordType(id);
                try
                {
                    model = ListModelHelper.GetListModel(type);
                    // A savedId of null or 0 means no saved layout, so the default list parameters
                    // are loaded; any other value loads that stored layout instead.
                    if (savedId.HasValue && savedId != 0)
                        model.LoadSavedLayout(savedId.Value, false);
                    else
                        model.LoadListParameters(false);
                    // A non-empty filter is parsed after the layout or the default parameters have
                    // been loaded, so it is applied on top of them and before the data is fetched.
                    if (filter.Length > 0)
                        model.ParsePassedFilter(filter);
                    model.LoadListData();
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                    notification.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            // Unlike ProfileList, errors here redirect to the notification page, because this
            // action renders a full view rather than a partial.
            if (notification == null)
                return View(model);
            else
                return RedirectToAction("Index", "Notification", new { key = SessionHelper.SaveNotificationInSession(notification) });
        }

        /// <summary>
        /// JSON refresh of list data. The list model is rebuilt from the client's NCListJson state
        /// and its data is loaded, without reloading parameters. On failure the raw exception
        /// message is returned in a Notification with layout None.
        /// </summary>
        public JsonResult getData(NCListJson info)
        {
            Notification notification = null;
            dynamic model = null;
            try
            {
                try
                {
                    // The model is typed dynamic, so LoadListData binds at run time to whatever
                    // concrete model GetListModel returns for info.Type.
                    model = ListModelHelper.GetListModel(info.Type, info);
                    model.LoadListData();
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reloads a list from client state and returns it as JSON with its rendered HTML attached.
        /// If the client asked to save the layout, the layout is written first and the saved id is
        /// copied onto the model. Then parameters are reloaded, data is loaded and the list is
        /// prepared for display before the partial views are rendered.
        /// </summary>
        public JsonResult getHtml(NCListJson info)
        {
            Notification notification = null;
            dynamic model = null;
            try
            {
                try
                {
                    model = ListModelHelper.GetListModel(info.Type, info);
                    if (info.SaveLayout)
                    {
                        // The save is passed info before the model reads info.SavedLayoutId, so
                        // any id the save stores on info is what the model receives.
                        saveLayoutInDB(info);
                        model.SavedLayoutId = info.SavedLayoutId;
                    }

                    // The order matters: parameters are reloaded after the optional layout save
                    // and before LoadListData, and PrepareListForDisplay runs last on the loaded
                    // data.
                    model.ReloadListParameters();
                    model.LoadListData();
                    model.PrepareListForDisplay();
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            // Rendering happens only on success. The notification reply returns early because
            // there is no loaded model to render.
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // Card layouts use one card partial. Other layouts render the headers and columns
            // separately when the client sets LoadTableDiv, or only the columns partial otherwise.
            if (model.LayoutType == LayoutTypeEnum.CardList)
            {
                model.HTML = RenderPartialViewToString("~/Views/Shared/_cardListData.cshtml", model);
            }
            else if (info.LoadTableDiv)
            {
                model.HTML = RenderPartialViewToString("~/Views/Shared/_listHeaders.cshtml", model);
                // With LoadTableDiv set, HTML carries the headers and AditionalHTML carries the
                // columns, both rendered from the same model.
                model.AditionalHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model);
            }
            else
            {
                model.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model);
            }

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the line items of a document held in session as a paged list with rendered HTML.
        /// The lines come from the parent type's service through GetListWithPaging rather than from
        /// the list model's own LoadListData, so only the model's parameters are reloaded here.
        /// </summary>
        public JsonResult getDocHtml(NCListJson info)
        {
            Notification notification = null;
            dynamic model = null;
            try
            {
                try
                {
                    model = ListModelHelper.GetListModel(info.Type, info);
                    model.ReloadListParameters();

                    // The document is read from session state, keyed by the parent id and parent
                    // type that the client sent.
                    var doc = SessionHelper.GetDocFromSessionState(info.ParentId, info.ParentType);
                    // The service is resolved by the parent's record type, because the lines
                    // belong to that document. Dynamic dispatch finds UpdatePagingForLastLine and
                    // GetListWithPaging on whichever service is returned.
                    dynamic invService = DataServiceHelper.GetService(info.ParentType, SessionHelper.GetSessionInfo());

                    // The client's paging is set on the model. When GetLastLine is set,
                    // UpdatePagingForLastLine is called with that paging before the page is
                    // fetched, so the fetch uses the paging as updated.
                    model.Pagings = info.Pagings;
                    if (info.GetLastLine)
                        invService.UpdatePagingForLastLine(doc, info.Pagings, info.Filters);

                    // The service result is cast to IEnumerable<LineItem> and materialized with
                    // ToList, so the views receive a concrete list. ParentId and ParentType are
                    // copied on for the rendered markup.
                    model.ItemsList = ((IEnumerable<LineItem>)invService.GetListWithPaging(doc, info.Pagings, info.Filters)).ToList();
                    model.ParentId = info.ParentId;
                    model.ParentType = info.ParentType;
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // There is no card branch here: document lines are rendered either as headers plus
            // columns, or as columns only, depending on LoadTableDiv.
            if (info.LoadTableDiv)
            {
                model.HTML = RenderPartialViewToString("~/Views/Shared/_listHeaders.cshtml", model);
                model.AditionalHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model);
            }
            else
            {
                model.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model);
            }

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Autocomplete suggestions for one property of a record type. Text properties go through
        /// ListsHelper.autocompleteCollections. Other properties go through the data service for
        /// the type, which is created with the AppSession of a newly built AppPageModel.
        /// recordsPerPage, 5 by default, is passed to either source.
        /// </summary>
        public JsonResult autocomplete(int recordType, string propertyName, string searchTerm, bool istextproperty, int recordsPerPage = 5)
        {
            Notification notification = null;

            dynamic si = null;
            var list = new List<AutoComplete>();
            try
            {
                // If the integer does not parse and ParseInt throws, the outer catch reports
                // InvalidRecordType instead of the parser's own message.
                RecordTypeEnum type = EnumHelper<RecordTypeEnum>.ParseInt(recordType);
                try
                {
                    // The page model is built first so that its AppSession can be handed to
                    // DataServiceHelper.GetService in the non-text branch.
                    si = new AppPageModel(true, false);
                    if (istextproperty)
                        list = ListsHelper.autocompleteCollections(type, propertyName, searchTerm, recordsPerPage);
                    else
                    {
                        var invService = DataServiceHelper.GetService(type, si.AppSession);
                        list = invService.AutoComplete(propertyName, searchTerm, recordsPerPage);
                    }
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    // Errors from the lookup itself use the Public layout, unlike the
                    // InvalidRecordType reply below, which uses None.
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.Public };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The same lookup as the text-property branch of autocomplete, exposed directly and
        /// without building a page model; the reply is the suggestion list or a notification.
        /// </summary>
        public JsonResult autocompleteCollections(int recordType, string propertyName, string searchTerm, int recordsPerPage = 5)
        {
            Notification notification = null;
            RecordTypeEnum type;
            List<AutoComplete> list = new List<AutoComplete>();
            try
            {
                type = EnumHelper<RecordTypeEnum>.ParseInt(recordType);
                try
                {
                    list = ListsHelper.autocompleteCollections(type, propertyName, searchTerm, recordsPerPage);
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Suggestion source for lookup fields. It reads the value and text properties from the
        /// record class's NCDisplayHint attribute, then filters records by session restrictions,
        /// the search term and the parent context. It sorts by the text property and returns one
        /// page of label/value pairs. When allowPaging is set and more pages exist, a trailing
        /// "..." entry with value -1 marks that there is more.
        /// </summary>
        public JsonResult autocompleteLookup(int recordType, string searchTerm, int nameId = 0, int parentType = 0,
            int recordsPerPage = 5, int pageNumber = 1, bool allowPaging = false, string customWhere = "")
        {
            Notification notification = null;
            AppPageModel si = null;
            var list = new List<AutoComplete>();
            RecordTypeEnum type;
            dynamic recordService = null;
            try
            {
                // The page model supplies AppSession. That session carries the sales rep and
                // location restrictions used below and is also passed to the record service.
                si = new AppPageModel(true, false);
                type = DataServiceHelper.GetRecordType(recordType);
                // The service can depend on the parent type; GetRecordService swaps in a different
                // service for customer lookups under some parents.
                recordService = GetRecordService(type, parentType, si.AppSession);

                try
                {
                    // Page numbers of zero or less become 1, so pageNumber=0 or -3 requests page
                    // 1. recordsPerPage is used unchanged.
                    Paging pages = new Paging
                    {
                        PageNumber = pageNumber <= 0 ? 1 : pageNumber,
                        RecordsPerPage = recordsPerPage
                    };
                    // An instance of the record class is created only so its type can be inspected
                    // for NCDisplayHint. Passing true to GetCustomAttributes also counts
                    // attributes inherited from base classes.
                    var itmService = Activator.CreateInstance(DataServiceHelper.GetType(type));
                    string valueProperty = "";
                    string textProperty = "";
                    var nvs = itmService.GetType().GetCustomAttributes(typeof(NCDisplayHint), true);
                    // Only the first hint is used. ValueProperty names the member returned as each
                    // suggestion's value; TextProperty names the member that is displayed,
                    // searched with ncLike and sorted on.
                    if (nvs.Any())
                    {
                        var nvsRaw = (NCDisplayHint)nvs.FirstOrDefault();
                        valueProperty = nvsRaw.ValueProperty;
                        if ((string.Compare(textProperty, string.Empty, true) == 0))
                        {
                            textProperty = nvsRaw.TextProperty;
                        }
                    }
                    // A type with no hint, or a hint whose ValueProperty is empty, stops the
                    // lookup with NotImplementedException. The inner catch returns that as a
                    // notification.
                    if (valueProperty == string.Empty)
                    {
                        throw new NotImplementedException();
                    }

                    Filter filter = new Filter();
                    // The check uses the role type from GetRecordTypeEnumForRole, not the raw
                    // type. For the six roles listed, records whose IsActive equals 0 are
                    // excluded.
                    var roleType = DataServiceHelper.GetRecordTypeEnumForRole(type);
                    if (roleType == RecordTypeEnum.Lead || roleType == RecordTypeEnum.Customer
                        || roleType == RecordTypeEnum.Vendor || roleType == RecordTypeEnum.Job
                        || roleType == RecordTypeEnum.SalesRep || roleType == RecordTypeEnum.Item)
                    {
                        filter.Fields.Add(new FilterField { IsHidden = true, PropertyName = "IsActive", FilterValueArray = "0", Operator = FilterOpEnum.ncNotEqualTo, FieldType = DataTypeEnum.ncYesNo });
                    }
                    // When the session has a sales rep restriction, customer and lead lookups are
                    // limited to those reps. The ids are joined into one comma list for ncIn, so
                    // reps 4 and 9 give "4,9". This check compares the raw recordType, not the
                    // role type.
                    if (si.AppSession.SalesRefFilter != null && si.AppSession.SalesRefFilter.Count() > 0)
                    {
                        if (recordType == (int)RecordTypeEnum.Customer || recordType == (int)RecordTypeEnum.Lead)
                            filter.Fields.Add(new FilterField { IsHidden = true, PropertyName = "SalesRepRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", si.AppSession.SalesRefFilter), FieldType = DataTypeEnum.ncString });
                    }

                    // Location lookups are restricted the same way, using the session's location
                    // list against LocationRef.Id.
                    if (si.AppSession.LocationFilter != null && si.AppSession.LocationFilter.Count() > 0 && recordType == (int)RecordTypeEnum.Location)
                    {
                        filter.Fields.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", si.AppSession.LocationFilter), FieldType = DataTypeEnum.ncString });
                    }
                    // A null or empty search term adds no text filter, so the result is the first
                    // requested page of all records the other filters allow.
                    if (searchTerm != null && searchTerm != "")
                    {
                        filter.Fields.Add(new FilterField { PropertyName = textProperty, FilterValueArray = searchTerm, Operator = FilterOpEnum.ncLike });
                    }

                    // Parent-specific filters are added last to the same field list; a parentType
                    // of 0 adds none.
                    SetFiltersByParentType(filter.Fields, type, parentType, nameId, roleType, customWhere);
                    var order = new Sort();
                    order.Fields.Add(new SortField { PropertyName = textProperty });
                    // PagedList is given the pages object; the check below reads
                    // pages.NumberOfPages after this call returns.
                    var itmList = recordService.PagedList(filter, order, pages);
                    foreach (var itm in itmList)
                    {
                        var ac = GetAutocomplete(textProperty, valueProperty, itm, type);
                        list.Add(ac);
                    }
                    // The marker is added only when there is at least one suggestion and the page
                    // count exceeds the requested page. For example, with NumberOfPages at 3,
                    // requests for pages 1 and 2 get the marker and page 3 does not. The
                    // comparison uses the original pageNumber argument, not the clamped value.
                    if (allowPaging && list.Count > 0 && pages.NumberOfPages > pageNumber)
                    {
                        list.Add(new AutoComplete { label = "...", value = "-1" });
                    }
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds one suggestion by reading the text and value properties from the record through
        /// DataServiceHelper.GetNestedPropertyValue, so dotted paths work. Both results are
        /// converted to strings.
        /// </summary>
        private AutoComplete GetAutocomplete(string textProperty, string valueProperty,
            dynamic itm, RecordTypeEnum rType)
        {
            AutoComplete ac = new AutoComplete
            {
                label = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(itm, textProperty)),
                value = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(itm, valueProperty))
            };
            // For item-location lookups, a record that is a Bin with a location gets the location
            // name appended, so label "A1" with location "Main" becomes "A1 (Main)". Other
            // records, and bins without a location, keep the plain label.
            if (rType == RecordTypeEnum.ItemLocation)
            {
                var binItm = itm as Bin;
                if (binItm != null && binItm.LocationRef != null)
                {
                    ac.label = string.Format("{0} ({1})", ac.label, binItm.LocationRef.Name);
                }
            }
            return ac;
        }

        /// <summary>
        /// Adds hidden filter fields that narrow a lookup according to the parent record type.
        /// Within each case the choice depends on the looked-up type rType, or, for Inventory, on
        /// the role type masterType. nameId carries the id of a related record, such as a customer,
        /// item, location or vendor, depending on the case. Parent types without a case add
        /// nothing.
        /// </summary>
        private void SetFiltersByParentType(List<FilterField> filters, RecordTypeEnum rType,
            int parentType, int nameId, RecordTypeEnum masterType, string customWhere = "")
        {
            // A parentType of 0 means the lookup has no parent context, so no filters are added
            // and the parent type is never resolved.
            if (parentType == 0)
                return;
            var pType = DataServiceHelper.GetRecordType(parentType);
            string customerIdStr;
            dynamic service;
            int locationId;
            ItemTypeEnum transactionType;
            switch (pType)
            {
                case RecordTypeEnum.Integration:
                    // Under an Integration parent, only records with an integration link are
                    // allowed, and four item types are excluded through one comma list for
                    // ncNotIn.
                    filters.Add(new FilterField { IsHidden = true, PropertyName = "IntegrationRef.Id", Operator = FilterOpEnum.ncNotIsNull });
                    filters.Add(new FilterField
                    {
                        IsHidden = true,
                        PropertyName = "Type",
                        Operator = FilterOpEnum.ncNotIn,
                        FilterValueArray = string.Format("{0},{1},{2},{3}", (int)ItemTypeEnum.TradedAsset,
                            (int)ItemTypeEnum.Bullion, (int)ItemTypeEnum.Coin, (int)ItemTypeEnum.StoredMoney)
                    });
                    break;
                case RecordTypeEnum.Location:
                    // Item locations are limited to the location nameId when it is positive; other
                    // lookups under a Location parent are not filtered.
                    if (rType == RecordTypeEnum.ItemLocation && nameId > 0)
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    break;
                case RecordTypeEnum.Style:
                case RecordTypeEnum.StylePart:
                    // Under style parents, with a positive nameId, lots are limited to that item
                    // and vendor contacts to that vendor.
                    if (nameId > 0)
                    {
                        if (rType == RecordTypeEnum.LotOrSerial)
                        {
                            filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        }
                        else if (rType == RecordTypeEnum.VendorContact)
                        {
                            filters.Add(new FilterField { IsHidden = true, PropertyName = "VendorRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        }
                    }
                    break;
                case RecordTypeEnum.WorkOrder:
                case RecordTypeEnum.WorkOrderLine:
                    if (nameId > 0 && rType == RecordTypeEnum.LotOrSerial)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.ConversionList:
                    filters.Add(new FilterField { IsHidden = true, PropertyName = "KitType", Operator = FilterOpEnum.ncEqualTo, FilterValueArray = "0" });
                    filters.Add(new FilterField { IsHidden = true, PropertyName = "Type", Operator = FilterOpEnum.ncNotEqualTo, FilterValueArray = string.Format("{0}", (int)ItemTypeEnum.Coin) });
                    filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemGroupRef.Id", Operator = FilterOpEnum.ncNotEqualTo, FilterValueArray = string.Format("{0}", SystemConsts.StyleItemGroupId) });
                    break;
                case RecordTypeEnum.StyleMatrix:
                    filters.Add(new FilterField
                    {
                        IsHidden = true,
                        PropertyName = "ItemGroupRef.Id",
                        FilterValueArray = string.Empty,
                        InSelectStatement = SystemConsts.INSELECT_MAKEUSE_ISUSED
                    });
                    break;
                case RecordTypeEnum.Quote:
                case RecordTypeEnum.QuoteLine:
                    // For Job lookups, nameId is loaded through the parent-type service and the
                    // loaded record's customer id becomes the filter. For every other lookup,
                    // nameId is used as the customer id directly. Job lookups therefore cost one
                    // Load call.
                    customerIdStr = string.Empty;
                    if (nameId > 0)
                    {
                        if (rType == RecordTypeEnum.Job)
                        {
                            service = DataServiceHelper.GetService(pType, SessionHelper.GetSessionInfo());
                            customerIdStr = service.Load(nameId).CustomerRef.Id.ToString();
                        }
                        else
                        {
                            customerIdStr = nameId.ToString();
                        }
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = customerIdStr, Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    // Customer lookups from a Quote also add IsLead equal to 0, which excludes
                    // leads; a QuoteLine parent does not add this filter.
                    if (pType == RecordTypeEnum.Quote && rType == RecordTypeEnum.Customer)
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "IsLead", FilterValueArray = "0", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
                    break;
                case RecordTypeEnum.Inventory:
                    // This case tests masterType first. Item locations are limited to the location
                    // that CountService returns for nameId. Otherwise, Item lookups are limited to
                    // two item types through ncIn.
                    if (masterType == RecordTypeEnum.ItemLocation)
                    {
                        locationId = new CountService(SessionHelper.GetSessionInfo()).GetLocation(nameId);
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locationId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    else if (rType == RecordTypeEnum.Item)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "Type", FilterValueArray = string.Format("{0},{1}", (int)ItemTypeEnum.TradedAsset, (int)ItemTypeEnum.Bullion), Operator = FilterOpEnum.ncIn, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.SalesOrder:
                case RecordTypeEnum.SalesOrderLineItem:
                    // With a positive nameId, lots are limited to the item. Any other type is
                    // limited to the customer, and Customer lookups also exclude leads through
                    // IsLead equal to 0.
                    if (nameId > 0)
                    {
                        if (rType == RecordTypeEnum.LotOrSerial)
                        {
                            filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        }
                        else
                        {
                            filters.Add(new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                            if (rType == RecordTypeEnum.Customer)
                                filters.Add(new FilterField { IsHidden = true, PropertyName = "IsLead", FilterValueArray = "0", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
                        }
                    }
                    break;
                case RecordTypeEnum.Requisition:
                    // The two checks are independent: contacts filter on the customer and vendor
                    // contacts on the vendor, each only when nameId is positive.
                    if (rType == RecordTypeEnum.Contact && nameId > 0)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    if (rType == RecordTypeEnum.VendorContact && nameId > 0)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "VendorRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.ItemProxy:
                case RecordTypeEnum.SubItem:
                    // Item lookups exclude the style item group and then restrict Type. An
                    // ItemProxy parent allows two item types through ncIn, while a SubItem parent
                    // allows only one through ncEqualTo. Lot lookups are limited to the item when
                    // nameId is non-zero.
                    if (rType == RecordTypeEnum.Item)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemGroupRef.Id", Operator = FilterOpEnum.ncNotEqualTo, FilterValueArray = string.Format("{0}", SystemConsts.StyleItemGroupId) });
                        string itemTypes = string.Join(",", new List<int>() { (int)ItemTypeEnum.Bullion, (int)ItemTypeEnum.StoredMoney });
                        if (pType == RecordTypeEnum.ItemProxy)
                            filters.Add(new FilterField
                            {
                                IsHidden = true,
                                PropertyName = "Type",
                                FilterValueArray = itemTypes,
                                Operator = FilterOpEnum.ncIn,
                                FieldType = DataTypeEnum.ncString
                            });
                        else
                            filters.Add(new FilterField
                            {
                                IsHidden = true,
                                PropertyName = "Type",
                                FilterValueArray = ((int)ItemTypeEnum.Bullion).ToString(),
                                Operator = FilterOpEnum.ncEqualTo,
                                FieldType = DataTypeEnum.ncString
                            });
                    }
                    else if (rType == RecordTypeEnum.LotOrSerial && nameId != 0)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.Job:
                    // Any lookup under a Job parent with a positive nameId is limited to that
                    // customer.
                    if (nameId > 0)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.Item:
                    // This lot filter does not test nameId, so a nameId of 0 filters on ItemRef.Id
                    // equal to 0.
                    if (rType == RecordTypeEnum.LotOrSerial)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.SalesRep:
                    // Sales rep lookups under a SalesRep parent filter on PaymentRef.Id equal to
                    // nameId.
                    if (rType == RecordTypeEnum.SalesRep)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "PaymentRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.LineItem:
                    // Every lookup except item locations gets the item-type filters for
                    // TradedAsset. Those filters also read customWhere.
                    if (rType != RecordTypeEnum.ItemLocation)
                    {
                        SetItemProxyOrSubitemFilters(filters, ItemTypeEnum.TradedAsset, customWhere);
                    }
                    break;
                case RecordTypeEnum.ItemMatrix:
                    if (rType == RecordTypeEnum.Item)
                    {
                        // Item lookups under an item matrix must share the item type of record
                        // nameId, which is fetched from ItemService, and must have no
                        // StyleMatrixId.
                        transactionType = new ItemService(SessionHelper.GetSessionInfo()).GetItemType(nameId);
                        filters.Add(new FilterField
                        {
                            IsHidden = true,
                            PropertyName = "Type",
                            FilterValueArray = ((int)transactionType).ToString(),
                            Operator = FilterOpEnum.ncEqualTo,
                            FieldType = DataTypeEnum.ncInt
                        });

                        filters.Add(new FilterField
                        {
                            IsHidden = true,
                            PropertyName = "StyleMatrixId",
                            Operator = FilterOpEnum.ncIsNull
                        });
                    }
                    break;
                case RecordTypeEnum.CreditCard:
                    // This case and the payment and receipt parents below each pass one
                    // ItemTypeEnum value to SetItemProxyOrSubitemFilters; CashRefund skips it for
                    // item-location lookups.
                    SetItemProxyOrSubitemFilters(filters, ItemTypeEnum.CreditCard, customWhere);
                    break;
                case RecordTypeEnum.CashRefund:
                    if (rType != RecordTypeEnum.ItemLocation)
                    {
                        SetItemProxyOrSubitemFilters(filters, ItemTypeEnum.Bullion, customWhere);
                    }
                    break;
                case RecordTypeEnum.CashPayment:
                    SetItemProxyOrSubitemFilters(filters, ItemTypeEnum.CashPayment, customWhere);
                    break;
                case RecordTypeEnum.GiftCertificate:
                    SetItemProxyOrSubitemFilters(filters, ItemTypeEnum.StoredMoney, customWhere);
                    break;
                case RecordTypeEnum.CashReceipt:
                    SetItemProxyOrSubitemFilters(filters, ItemTypeEnum.Cash, customWhere);
                    break;
                case RecordTypeEnum.CheckReceipt:
                    SetItemProxyOrSubitemFilters(filters, ItemTypeEnum.Coin, customWhere);
                    break;
                case RecordTypeEnum.WorkTicket:
                    // Under a work ticket, Item lookups exclude the Coin type.
                    if (rType == RecordTypeEnum.Item)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "Type", FilterValueArray = ((int)ItemTypeEnum.Coin).ToString(), Operator = FilterOpEnum.ncNotEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.Opportunity:
                    // Contacts under an opportunity are limited to customer nameId when nameId is
                    // positive.
                    if (rType == RecordTypeEnum.Contact && nameId > 0)
                    {
                        filters.Add(new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = nameId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                    }
                    break;
                case RecordTypeEnum.StockCountSession:
                    // Item lookups in a stock count session are limited to two item types and
                    // return at once, skipping the ROI values below.
                    if (rType == RecordTypeEnum.Item)
                    {
                        filters.Add(new FilterField
                        {
                            PropertyName = "Type",
                            FilterValueArray = ((int)ItemTypeEnum.TradedAsset).ToString() + "," + ((int)ItemTypeEnum.Bullion).ToString(),
                            Operator = FilterOpEnum.ncIn,
                            FieldType = DataTypeEnum.ncInt,
                            IsHidden = true
                        });
                        return;
                    }
                    // The ROI value is split on dashes and its first five parts are read as
                    // integers by position: an item type, an item id, a location id, a bin id, and
                    // a flag where 1 means same bin. For example, "1-25-3-7-1" gives item 25,
                    // location 3, bin 7 and same bin. A null or empty string adds nothing.
                    string roiVars = ROIModelHelper.GetROIVars();
                    if (!string.IsNullOrEmpty(roiVars))
                    {
                        var arrROIVars = roiVars.Split('-');
                        var itemType = Convert.ToInt32(arrROIVars[0]);
                        var itemId = Convert.ToInt32(arrROIVars[1]);
                        var locationID = Convert.ToInt32(arrROIVars[2]);
                        var binId = Convert.ToInt32(arrROIVars[3]);
                        var isSameBin = Convert.ToInt32(arrROIVars[4]) == 1 ? true : false;

                        // Item-location lookups are limited to the location taken from the ROI
                        // value.
                        if (rType == RecordTypeEnum.ItemLocation)
                        {
                            filters.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locationID.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        }
                        else if (rType == RecordTypeEnum.LotOrSerial)
                        {
                            // With the same-bin flag, lots are limited to those with positive
                            // on-hand stock of the item in that bin. Matching inventory rows are
                            // listed first and their lot ids collected.
                            if (isSameBin == true)
                            {
                                var invService = new InventoryService(SessionHelper.GetSessionInfo());

                                List<FilterField> invfilters = new List<FilterField>();
                                invfilters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = itemId.ToString() });
                                invfilters.Add(new FilterField { IsHidden = true, PropertyName = "BinRef.Id", FilterValueArray = binId.ToString() });
                                invfilters.Add(new FilterField { IsHidden = true, PropertyName = "OnHand", Operator = FilterOpEnum.ncGreaterThan, FilterValueArray = "0" });
                                invfilters.Add(new FilterField { IsHidden = true, PropertyName = "LotOrSerialRef.Id", Operator = FilterOpEnum.ncNotIsNull });

                                List<Inventory> inventoryItms = invService.List(invfilters, null, "");
                                // An empty inventory result must still give an empty lookup, so an
                                // id filter that matches nothing is added rather than leaving lots
                                // unfiltered.
                                if (inventoryItms.Count == 0)
                                {
                                    filters.Add(new FilterField { IsHidden = true, PropertyName = "Id", FilterValueArray = "-1", Operator = FilterOpEnum.ncEqualTo }); // not valid id
                                    return;
                                }

                                // Lot ids are joined for ncIn, so rows with lots 11 and 14 give
                                // "11,14". The ncNotIsNull filter on LotOrSerialRef.Id limits the
                                // listed rows to ones that have a lot.
                                string lotOrSerialIds = string.Join(",", inventoryItms.Select(i => i.LotOrSerialRef.Id.ToString()).ToArray());
                                filters.Add(new FilterField { IsHidden = true, PropertyName = "Id", FilterValueArray = lotOrSerialIds, Operator = FilterOpEnum.ncIn, FieldType = DataTypeEnum.ncInt });
                            }
                            else
                            {
                                // Without the same-bin flag, lots are limited to the item in any
                                // bin.
                                filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = itemId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds the Type filter for a lookup of items of itemType. Types that track quantity get
        /// extra handling. Other types only require the exact type.
        /// </summary>
        private void SetItemProxyOrSubitemFilters(List<FilterField> filters, ItemTypeEnum itemType, string customWhere)
        {
            if (FenneNix.ConversionsHelper.IsTrackQuantityType(itemType))
            {
                SessionInfo si = SessionHelper.GetSessionInfo();

                // Index 2 is the third dash-separated part of customWhere, so "x-y-ProxyRef" adds
                // the integration filter. With fewer than three parts this throws
                // IndexOutOfRangeException, which the calling action's catch turns into a
                // notification.
                if (customWhere.Split(new[] { '-' })[2] == "ProxyRef")
                {
                    filters.Add(new FilterField { IsHidden = true, PropertyName = "IntegrationRef.Id", Operator = FilterOpEnum.ncNotIsNull });
                }
                // The exact type is required unless the installation is SaaS without inventory
                // sync to accounting; in that case four item types are excluded instead.
                if (!SystemVariables.IsSaaS || si.SyncInventoryToAccounting)
                {
                    filters.Add(new FilterField { IsHidden = true, PropertyName = "Type", FilterValueArray = string.Format("{0}", (int)itemType), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                }
                else
                {
                    filters.Add(new FilterField { IsHidden = true, PropertyName = "Type", Operator = FilterOpEnum.ncNotIn, FilterValueArray = string.Format("{0},{1},{2},{3}", (int)ItemTypeEnum.TradedAsset, (int)ItemTypeEnum.Bullion, (int)ItemTypeEnum.Coin, (int)ItemTypeEnum.StoredMoney) });
                }
            }
            else
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "Type", FilterValueArray = string.Format("{0}", (int)itemType), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
            }
        }

        /// <summary>
        /// Chooses the data service for a lookup. Customer lookups under a Quote, QuoteLine or Job
        /// parent get a CustomerOrLeadService. Every other combination, including other record
        /// types under those parents, uses DataServiceHelper.GetService.
        /// </summary>
        private dynamic GetRecordService(RecordTypeEnum recordType, int parent, SessionInfo session)
        {
            if (parent != 0)
            {
                RecordTypeEnum parentType = DataServiceHelper.GetRecordType(parent);
                switch (parentType)
                {
                    case RecordTypeEnum.Quote:
                    case RecordTypeEnum.QuoteLine:
                    case RecordTypeEnum.Job:
                        // For other record types under these three parents, the break falls
                        // through to the GetService call after the switch.
                        if (recordType == RecordTypeEnum.Customer)
                            return new CustomerOrLeadService(session);
                        break;
                    default:
                        return DataServiceHelper.GetService(recordType, session);
                }
            }
            return DataServiceHelper.GetService(recordType, session);
        }

        /// <summary>
        /// Stores the client's list layout through LayoutEditorModel and echoes the posted info
        /// back, including anything the save set on it. A notification is returned instead if
        /// building the page model or saving throws.
        /// </summary>
        public JsonResult saveLayout(NCListJson info)
        {
            Notification notification = null;

            try
            {
                var model = new AppPageModel(true, false);
                saveLayoutInDB(info);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(info, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes a saved layout and returns the integer result of DeleteLayoutfromDB, or a
        /// notification if anything throws.
        /// </summary>
        public JsonResult deleteLayout(int savedLayoutId, int recordType, int layoutType)
        {
            Notification notification = null;
            int resp = 0;
            try
            {
                var model = new AppPageModel(true, false);
                resp = DeleteLayoutFromDb(savedLayoutId, recordType, layoutType);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(resp, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes one record and returns the caller's paging, adjusted for the removed row. A
        /// Count is refused when CountService.Delete returns false, and a reorder analysis can be
        /// deleted only once it has finished. The two known business exceptions are returned
        /// without logging; all others are logged.
        /// </summary>
        public JsonResult deleteRecord(int type, int id, string lineType, Paging paging)
        {

            Notification notification = null;
            AppPageModel si = null;
            try
            {
                si = new AppPageModel(true, false);
                RecordTypeEnum rec = DataServiceHelper.GetRecordType(type);

                // For a Count, CountService.Delete runs first. If it returns false, the
                // FinalizeCountNotDelete message is returned at once. If it succeeds,
                // ListModelHelper.DeleteRecord below is still called for the same id.
                if (rec == RecordTypeEnum.Count)
                {
                    var countSv = new CountService(si.AppSession);

                    // The early return sends the notification directly and skips the paging
                    // adjustment.
                    if (countSv.Delete(id) == false)
                    {
                        notification = new Notification { Message = UIMsgs.FinalizeCountNotDelete, Layout = LayoutEnum.None };
                        return Json(notification, JsonRequestBehavior.AllowGet);
                    }
                }
                else if (rec == RecordTypeEnum.ReorderAnalysis)
                {
                    var dataService = new ReorderAnalysisService(si.AppSession);
                    var reoderAnalysis = dataService.Load(id);
                    // An analysis with no FinishedDateTime throws, which lands in the general
                    // catch and comes back as a notification.
                    if (reoderAnalysis.FinishedDateTime == null) throw new Exception(UIMsgs.ProcessNotFinished);

                }
                ListModelHelper.DeleteRecord(rec, si.AppSession, id);

                notification = new Notification { Message = UIMsgs.RecordDeleted, Type = NotificationTypeEnum.SaveResult, Layout = LayoutEnum.None };
                // TotalRecords is decremented before PageNumber is compared with NumberOfPages. So
                // if the removal drops the page count from 4 to 3, a client on page 4 is moved to
                // page 3.
                paging.TotalRecords -= 1;
                if (paging.PageNumber > paging.NumberOfPages)
                    paging.PageNumber = paging.NumberOfPages;
            }
            catch (ParentComplexEntityException ex)
            {
                // Both of these exception types are turned into notifications carrying their own
                // messages, without logging.
                notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
            }
            catch (ProxyOfARecordException ex)
            {
                notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
            }


            // The success path sets Type to SaveResult and so returns the updated paging.
            // Notifications built in the catch blocks do not set Type and are returned when it
            // equals Error.
            if (notification.Type == NotificationTypeEnum.Error)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(paging, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Shared by getHtml and saveLayout, so both save a layout through the same
        /// LayoutEditorModel call.
        /// </summary>
        private void saveLayoutInDB(NCListJson info)
        {
            var lay = new LayoutEditorModel();
            lay.SaveLayoutInDB(info);
        }

        /// <summary>
        /// Returns the result of LayoutEditorModel.DeleteLayoutfromDB unchanged to deleteLayout.
        /// </summary>
        private int DeleteLayoutFromDb(int id, int recordType, int layoutType)
        {
            var lay = new LayoutEditorModel();
            return lay.DeleteLayoutfromDB(id, recordType, layoutType);
        }

        /// <summary>
        /// Exports the list for a record type as a UTF-8 CSV download. The role must have
        /// print/export rights. The model is loaded with the default parameters, switched to the
        /// Print layout before its data is loaded, and its columns are written in display order.
        /// Any failure redirects to the notification page.
        /// </summary>
        public ActionResult exportListToCSV(string id, int parentType = 0, int layoutType = 0, int parentId = 0)
        {
            Notification notification = null;
            try
            {

                string typeName, fileName, contentType;
                INCList model = null;
                RecordTypeEnum type;
                type = DataServiceHelper.GetRecordType(id);
                // A non-empty message from GetCheckRolePrintExportMsg means the role lacks the
                // right. It is thrown so the catch logs it and shows it to the user.
                string hasNoPrintRights = SessionHelper.GetCheckRolePrintExportMsg(SessionHelper.GetSessionInfo().RoleId, type);
                if (hasNoPrintRights.Length > 0)
                    throw new Exception(hasNoPrintRights);
                model = ListModelHelper.GetListModel(type);
                // A zero parentType, layoutType or parentId leaves the model's own value in place;
                // non-zero values are applied before the parameters load.
                if (parentType != 0)
                    model.ParentType = EnumHelper<RecordTypeEnum>.ParseInt(parentType);
                if (layoutType != 0)
                    model.LayoutType = EnumHelper<LayoutTypeEnum>.ParseInt(layoutType);
                if (parentId != 0)
                    model.ParentId = parentId;
                // The Print layout is set after the parameters load and before LoadListData. The
                // cast to AppPageModel requires the list model to derive from it.
                model.LoadListParameters(false);
                ((AppPageModel)model).Layout = LayoutEnum.Print;
                model.LoadListData();
                // The preference can switch off the spreadsheet-formula escaping below; false is
                // passed as the fallback.
                var ignoreSecurityEscape = SessionHelper.GetPrefValue("IgnoreSecurityEscapeString", typeof(bool), false);
                // quote is the field separator, a comma, appended after every header and every
                // value.
                var quote = ",";
                StringBuilder sb = new StringBuilder();
                // Only property units that also appear in Columns are exported, ordered by each
                // column's DisplayOrder. For example, columns Name with order 2 and Code with
                // order 1 export Code then Name. A property unit with no matching column is left
                // out.
                var OrderedPropertyUnits = model.PropertyUnits.Join(model.Columns,
                   f => f.Key,
                   c => c.PropertyName,
                   (f, c) => new
                   {
                       f,
                       c
                   }).OrderBy(a => a.c.DisplayOrder).Select(p => p.f);
                foreach (var header in OrderedPropertyUnits)
                {
                    sb.Append(ListModelHelper.SanitizePrintValue(header.Caption) + quote);
                }

                sb.AppendLine();

                // Rows are read by reflection from the model's public List property, and each cell
                // is read by the property unit's Key, which may be a nested path.
                foreach (var itm in (IEnumerable)model.GetType().GetProperty("List").GetValue(model, null))
                {
                    foreach (var headerField in OrderedPropertyUnits)
                    {
                        string value = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(itm, headerField.Key));

                        // Idea from OWASP:
                        // https://www.owasp.org/index.php/CSV_Excel_Macro_Injection
                        if (!string.IsNullOrEmpty(value) && headerField.DateType == DataTypeEnum.ncString || headerField.DateType == DataTypeEnum.Special)
                        {
                            // When escaping is on, a value containing any of = + - @ | % gets a
                            // leading apostrophe, so "-5" becomes "'-5" and "a-b" becomes "'a-b".
                            // Spreadsheet programs then do not evaluate the value as a formula.
                            if (!ignoreSecurityEscape && (value.Contains('=') || value.Contains('+') || value.Contains('-') || value.Contains('@') || value.Contains('|') || value.Contains('%')))
                            {
                                value = "'" + value;
                            }
                        }

                        // For item lists in SaaS mode, ImageFile keeps only the part after the
                        // last backslash, so img\items\ring.png becomes ring.png.
                        if (model is NCListModel<Item> && headerField.Key == "ImageFile" && !string.IsNullOrEmpty(value) && SystemVariables.IsSaaS)
                        {
                            var split = value.Split('\\');
                            value = split[split.Length - 1];
                        }
                        // SanitizePrintValue runs after the apostrophe escaping, so it sees the
                        // escaped value.
                        sb.Append(ListModelHelper.SanitizePrintValue(value) + quote);
                    }
                    // The separator after the last cell of each row is removed before the line
                    // break.
                    sb.Remove(sb.Length - 1, 1).AppendLine();

                }

                typeName = model.Type.ToString();
                // The file name is the type name, an underscore and the current UTC time in
                // yyyyMMddHHmmss format, down to the second.
                fileName = typeName + "_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".csv";
                contentType = "text/csv";
                var file = sb.ToString();
                // Encoding.UTF8.GetBytes writes the text without a byte order mark.
                var fileContents = Encoding.UTF8.GetBytes(file);

                return File(fileContents, contentType, fileName);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ex.Message, Layout = LayoutEnum.Public };
            }

            if (notification == null)
                notification = new Notification { Message = UIMsgs.GenericError, Layout = LayoutEnum.Public };

            // The notification is stored in session and only its key travels in the redirect to
            // the notification page.
            var key = SessionHelper.SaveNotificationInSession(notification);
            return RedirectToAction("Index", "notification", new { key });


        }

        /// <summary>
        /// Print view of a list. It applies the same rights check, parent and layout overrides, and
        /// Print layout as the CSV export, but renders the loaded model with the printList view. A
        /// bad id reports InvalidRecordType; other failures, including missing print rights, report
        /// their own message on the Public layout.
        /// </summary>
        public ActionResult printList(string id, int parentType =0, int layoutType = 0, int parentId =0)
        {
            INCList model = null;
            RecordTypeEnum type;
            Notification notification = null;
            try
            {
                type = DataServiceHelper.GetRecordType(id);
                try
                {
                    // Missing print rights throw inside the inner try, so the user sees the rights
                    // message itself rather than InvalidRecordType.
                    string hasNoPrintRights = SessionHelper.GetCheckRolePrintExportMsg(SessionHelper.GetSessionInfo().RoleId, type);
                    if (hasNoPrintRights.Length > 0)
                        throw new Exception(hasNoPrintRights);
                    model = ListModelHelper.GetListModel(type);
                    if (parentType != 0)
                        model.ParentType = EnumHelper<RecordTypeEnum>.ParseInt(parentType);
                    if(layoutType != 0)
                        model.LayoutType = EnumHelper<LayoutTypeEnum>.ParseInt(layoutType);
                    if(parentId!=0)
                        model.ParentId = parentId;
                    // Overrides for parent and layout are applied before LoadListParameters, and
                    // the Print layout is set after it but before LoadListData, matching
                    // exportListToCSV.
                    model.LoadListParameters(false);

                    ((AppPageModel)model).Layout = LayoutEnum.Print;
                    model.LoadListData();
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.Public };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.Public };
            }

            if (notification != null)
            {
                var key = SessionHelper.SaveNotificationInSession(notification);
                return RedirectToAction("Index", "notification", new { key });
            }
            else
                return View(model);
        }

        /// <summary>
        /// Partial list embedded under a parent record. nameId becomes the model's ParentId, and
        /// parentType, when non-zero, becomes its ParentType. layoutType, ChildList by default,
        /// picks the partial view: ChildList and FullList each have their own view, and any other
        /// layout uses the card list.
        /// </summary>
        public PartialViewResult childList(string id, int parentType=0, int nameId = 0, int layoutType = (int)LayoutTypeEnum.ChildList, int subLayoutType=0)
        {
            INCList model = null;
            RecordTypeEnum type;
            Notification notification = null;
            // layoutType and subLayoutType are parsed before the try blocks, so a value that
            // ParseInt rejects is not handled by this action's catch blocks.
            var layout = EnumHelper<LayoutTypeEnum>.ParseInt(layoutType);
            var subLayout = EnumHelper<LayoutSubTypeEnum>.ParseInt(subLayoutType);
            try
            {
                type = DataServiceHelper.GetRecordType(id);
                try
                {
                    model = ListModelHelper.GetListModel(type);
                    // Layout, sub-layout and parent are set before LoadListParameters, so the
                    // parameters are loaded for this layout and parent.
                    model.LayoutType = layout;
                    model.LayoutSubType = subLayout;
                    model.ParentId = nameId;
                    if(parentType != 0)
                    {
                        model.ParentType = DataServiceHelper.GetRecordType(parentType);
                    }
                    model.LoadListParameters(false);
                    model.LoadListData();
                    model.PrepareListForDisplay();
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notification });
            else
            {
                // The same parsed layout chooses the partial view, so the markup matches the
                // parameters loaded for it.
                if (layout == LayoutTypeEnum.ChildList)
                    return PartialView("~/Views/Shared/_ChildList.cshtml", model);
                else if (layout == LayoutTypeEnum.FullList)
                    return PartialView("~/Views/Shared/_listTable.cshtml", model);
                else
                    return PartialView("~/Views/Shared/_cardList.cshtml", model);
            }
        }

        /// <summary>
        /// Saves an inline row edit. RecordType from the posted form picks the editor model, whose
        /// UpdateData receives the whole form and returns the record id that is sent back to the
        /// client.
        /// </summary>
        public JsonResult editRow(FormCollection formCollection)
        {
            dynamic model =null;
            Notification notification = null;
            int recid = 0;
            try
            {
                // A missing or non-numeric RecordType fails here or in GetRecordType and is
                // reported as InvalidRecordType.
                RecordTypeEnum type = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["RecordType"]));
                try
                {
                    model = GenericModelHelper.GetEditorModel(type);
                    recid =model.UpdateData(formCollection);
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.Public };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(recid, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns a description of the current filter: the CurentFilter_None text when the client
        /// sent no filter fields, otherwise CurrentFilter formatted with the model's
        /// BuildFilterDisplayText.
        /// </summary>
        public JsonResult getFilterText(NCListJson info)
        {
            Notification notification = null;
            dynamic model = null;
            string text = string.Empty;
            try
            {
                try
                {
                    model = ListModelHelper.GetListModel(info.Type, info);
                    // info.Filters and its Fields are read directly from the posted data, so both
                    // must be present for the count check.
                    if (info.Filters.Fields.Count == 0)
                        text = UIMsgs.CurentFilter_None;
                    else
                        text = string.Format(UIMsgs.CurrentFilter, model.BuildFilterDisplayText());
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            else
                return Json(text, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Applies a batch action to a document held in session, saves it through its record type's
        /// service and stores it back in session. Only ChangeSatus alters the document before the
        /// save. Every reply carries the id; on success it adds the RecordUpdated message and the
        /// document's status.
        /// </summary>
        public JsonResult performBatchAction(int ncid, int recordType, Dictionary<string, object> keyValues, int batchAction)
        {
            Notification notification = null;
            dynamic doc = null;
            try
            {
                var action = EnumHelper<BatchActionEnum>.ParseInt(batchAction);
                var rec = DataServiceHelper.GetRecordType(recordType);
                // The document is loaded from session state by ncid and record type, not from the
                // data service.
                doc = SessionHelper.GetDocFromSessionState(ncid, rec);
                var t = SessionHelper.GetSessionInfo();
                // The current session info is attached before the service lookup, so GetService
                // and Save run under that session.
                doc.AppSession = t;
                // For ChangeSatus, the new status id is read from keyValues["StatusRef"]. A
                // missing key throws KeyNotFoundException, which the catch turns into a
                // notification.
                if (action == BatchActionEnum.ChangeSatus)
                    doc.StatusRef = new EntityRef { Id = Convert.ToInt32(keyValues["StatusRef"]) };
                dynamic swservice = DataServiceHelper.GetService(rec, doc.AppSession);

                // Save runs on the dynamic service for the record type; any exception it throws
                // skips the session update below.
                swservice.Save(doc);
                // The saved document replaces the session copy, so later requests for the same
                // ncid see the new status.
                SessionHelper.SaveDocInSessionState(doc);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);

            }
            // Errors and successes share a reply shape keyed by id, with either a Notice or a
            // Message and Status.
            if (notification != null)
                return Json(new { id = ncid, Notice = notification }, JsonRequestBehavior.AllowGet);
            else
                return Json(new { id = ncid, Message = UIMsgs.RecordUpdated, Status = doc.StatusRef }, JsonRequestBehavior.AllowGet); // no document has a Name
        }
    }
}
