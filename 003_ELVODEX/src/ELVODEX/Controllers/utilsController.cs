/*
 * Serves the JSON, redirects and partial views that client-side page scripts call for dropdown
 * lists, single-record lookups, name-to-id resolution, document status, summary and revision
 * changes, and small text helpers. Most actions follow one pattern: get an application session
 * from a new AppPageModel or SessionHelper.GetSessionInfo, create a data service, do the work
 * inside try, and on an exception log it and return a Notification as JSON in place of the normal
 * payload. Record types arrive as ids or names, and DataServiceHelper maps them to RecordTypeEnum,
 * a dynamic service and a model type. The NCDisplayHint attribute on that model type names the
 * properties that hold each record's value and text. Document actions read the open document from
 * session state, change it, and write it back with SaveDocInSessionState, so later calls in the
 * same session see the change.
 */
using FenneNix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Linq;
using A = FenneNix.Resources;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Inherits RenderToStringController, which supplies the RenderPartialViewToString used by
    /// UpdateSummary to send rendered HTML inside a JSON reply.
    /// </summary>
    public  class utilsController : RenderToStringController
    {
        #region GetDropDownList Returns the list for dropdowns in lookups inside Json
        /// <summary>
        /// Builds value/text pairs for a lookup dropdown. The first attempt treats id as a record
        /// type name; if any step of that path throws, the bare catch treats id as a custom field
        /// name instead. An error outside the inner try becomes a notification.
        /// </summary>
        public JsonResult getDynamicDropDownList(string id, int typeId = 0)
        {
            Notification notification = null;
            AppPageModel model = null;
            List<SelectListItem> items = new List<SelectListItem>();
            try
            {
                // Created before the inner try so the fallback branch can still use
                // model.AppSession; if this constructor throws, the outer catch handles it and no
                // fallback runs.
                model = new AppPageModel(true, false);

                try
                {
                    // An id that does not resolve to a record type throws here and sends control
                    // to the custom-field branch below.
                    RecordTypeEnum recordType = DataServiceHelper.GetRecordType(id);
                    dynamic service = DataServiceHelper.GetService(recordType, model.AppSession);
                    // The instance is created only so the NCDisplayHint attribute can be read from
                    // its runtime type.
                    object modelProperty = Activator.CreateInstance(DataServiceHelper.GetType(recordType));
                    List<FilterField> filters = DataServiceHelper.GetStandandFilters(recordType, model.AppSession);
                    // typeId and the filter list go to UIHelper so filters tied to a parent record
                    // can be added to the standard ones before the list call.
                    UIHelper.AddParentFiltersForDynamicDropDownList(recordType, typeId, filters);
                    // FirstOrDefault yields null when the model type has no NCDisplayHint; the
                    // property reads on the next lines then throw, and the custom-field branch
                    // runs.
                    var hint = (NCDisplayHint)modelProperty.GetType().GetCustomAttributes(typeof(NCDisplayHint), true).FirstOrDefault();
                    string valueProperty = hint.ValueProperty;
                    string textProperty = hint.TextProperty;

                    Sort sort = new Sort();
                    // Document statuses are ordered by their DisplayOrder column. Every other type
                    // is sorted ascending on its hinted text property, so those lists come back
                    // alphabetical.
                    if ((int)recordType == (int)RecordTypeEnum.DocStatus)
                    {
                        sort.Fields.Add(new SortField() { Direction = SortDirEnum.Asc, PropertyName = "DisplayOrder" });
                    }
                    else
                    {
                        sort.Fields.Add(new SortField() { Direction = SortDirEnum.Asc, PropertyName = textProperty });
                    }

                    // Each row is read through reflection using the hinted property names, and
                    // both values are turned into strings for the SelectListItem.
                    foreach (dynamic item in service.List(filters, sort))
                    {
                        items.Add(new SelectListItem()
                        {
                            Value = item.GetType().GetProperty(valueProperty).GetValue(item, null).ToString(),
                            Text = item.GetType().GetProperty(textProperty).GetValue(item, null).ToString()
                        });
                    }
                }
                catch
                {
                    // Fallback: id is taken as a custom field name, and the stored selections for
                    // that field become the options.
                    CustomFieldSelectionService service = new CustomFieldSelectionService(model.AppSession);
                    List<FilterField> filters = new List<FilterField>
                    {
                        new FilterField
                        {
                            // Filters the selections on FieldName equal to the requested id.
                            PropertyName = "FieldName",
                            FilterValueArray = id
                        }
                    };

                    foreach (CustomFieldSelection item in service.List(filters, null))
                    {
                        // A custom selection has only a name, so that name serves as both the
                        // posted value and the shown text.
                        items.Add(new SelectListItem() { Value = item.SelectionName, Text = item.SelectionName });
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged, then turned into a notification whose layout is reset to
                // None before it goes back as JSON.
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            JsonResult result = Json(items, JsonRequestBehavior.AllowGet);
            // Lifts the serializer's default length limit, so very long option lists serialize
            // instead of failing.
            result.MaxJsonLength = int.MaxValue;
            return result;
        }

        /// <summary>
        /// Get Drop Down list for statically listed data
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult getSystemDropDownList(string id)
        {
            // Serves dropdowns whose options come from a fixed list that UIHelper resolves by
            // name, not from stored records.
            IEnumerable<SelectListItem> items = null;
            Notification notification = null;
            AppPageModel model = null;

            try
            {
                model = new AppPageModel(true, false);
                // id is the name of the static list, for example "AccountTypeList" as
                // checkAccountType uses it.
                items = UIHelper.GetStaticList(id, model.AppSession);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (notification != null)
            {
                // Unlike the dynamic lookup, the notification is also saved in session and keeps
                // its Public layout.
                SessionHelper.SaveNotificationInSession(notification);
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(items, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Get Filter Operator
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult getFilterOpGrouping(string id)
        {
            // There is no try here, so an exception from GetFilterOpGrouping leaves this action
            // unhandled and goes to the MVC pipeline.
            return Json(UIHelper.GetFilterOpGrouping(id), JsonRequestBehavior.AllowGet);
        }
        #endregion

        /// <summary>
        /// Writes one property value, such as a note, to one record. For transaction types it also
        /// copies the value into the session copy of the open document.
        /// </summary>
        public JsonResult saveNote(string id, string noteValue, int recordTypeId, string propertyName)
        {
            dynamic model = null;
            RecordTypeEnum recordType;

            Notification notification = null;
            try
            {
                // recordTypeId is an integer code; the same number is used below as the TranType
                // key.
                recordType = DataServiceHelper.GetRecordType(recordTypeId);
                model = GenericModelHelper.GetEditorModel(recordType);
                // id must be numeric; int.Parse throws otherwise, and that error is reported as
                // described in the catch.
                model.UpdateSingle(int.Parse(id), noteValue, propertyName);

                TranType transtype = new refTranTypeService(model.AppSession).Load(recordTypeId);
                // Only types whose TranType has a nonzero ListID and is a transaction keep an open
                // document in session state that needs the same change.
                if (transtype.ListID != 0 && transtype.IsTxn)
                {
                    dynamic doc = SessionHelper.GetDocFromSessionState(int.Parse(id), recordType);
                    // Sets the named property on the cached document, then stores it again, so the
                    // session copy holds the same value as the saved record.
                    ReflectionHelper.PopluateObjectValue(doc, propertyName, noteValue);
                    SessionHelper.SaveDocInSessionState(doc);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                // Any failure, whatever its cause, reaches the client as the InvalidRecordType
                // message; the real exception is only in the log.
                notification = SessionHelper.GetNotification(new Exception(A.ValidationErrors.InvalidRecordType), LayoutEnum.Public);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // On success the editor model itself is serialized back to the caller.
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        #region Redirects user to detail page
        /// <summary>
        /// Sends the browser to the details page for a record, given its numeric record type and
        /// id.
        /// </summary>
        public ActionResult redirectThroughLink(int type, int id)
        {
            // A zero type or id cannot name a record, so the user goes to the notification page;
            // the msg value is whatever SaveNotificationInSession returns for the stored
            // notification.
            if (type == 0 || id == 0)
            {
                Notification notification = SessionHelper.GetNotification(new Exception(Resources.MiscLabels.InvalidPageRequest), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { msg = SessionHelper.SaveNotificationInSession(notification) });
            }

            // The menu entry for the record type supplies the relative Uri of its details page.
            Menu detailsPage = UIHelper.GetDetailsPage(EnumHelper<RecordTypeEnum>.ParseInt(type), SessionHelper.GetSessionInfo());
            // "~/" is resolved against the application root and the id is appended as a query
            // string; for example, Uri "orders/details" and id 42 give "/orders/details?id=42"
            // when the app runs at the site root.
            string url = UrlHelper.GenerateContentUrl("~/" + detailsPage.Uri, HttpContext) + "?id=" + id;
            return Redirect(url);
        }
        #endregion       

        #region Lookup Json Returns

        /// <summary>
        /// Method to return the Ship Method details
        /// </summary>
        /// <param name="id">Ship Method Id</param>
        /// <returns></returns>
        public JsonResult getShipMethod(int id, decimal exchangeRate)
        {
            // Returns one ship method by id, with its price converted using the exchange rate the
            // caller supplies.
            Notification notification = null;
            ShipMethod shipMethod = null;

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                ShipMethodService service = new ShipMethodService(am.AppSession);
                shipMethod = service.Load(id);
                // The conversion changes only the loaded object that is serialized; nothing is
                // saved back.
                shipMethod.Price = ConversionsHelper.GetDisplayFX(shipMethod.Price, exchangeRate);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            // Every lookup below uses the same reply shape: a Notification with layout None on
            // failure, the loaded object on success.
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(shipMethod, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Method to return the Discount details
        /// </summary>
        /// <param name="id">Discount Id</param>
        /// <returns></returns>
        public JsonResult getDiscount(int id)
        {
            // Returns the discount record for the given id as JSON.
            Notification notification = null;
            FenneNix.Discount discount = null;

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                DiscountService service = new DiscountService(am.AppSession);
                discount = service.Load(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(discount, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Method to return no of days for warranty type
        /// </summary>
        /// <param name="warrantyId">warantyId</param>
        /// <returns></returns>
        public JsonResult getWarrantyDays(int warrantyId)
        {
            // Returns only the number of days of the warranty type, not the whole record.
            Notification notification = null;
            FenneNix.WarrantyType warrantyType = null;

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                WarrantyTypeService service = new WarrantyTypeService(am.AppSession);
                warrantyType = service.Load(warrantyId);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // The client gets a bare number taken from the loaded warranty type.
            return Json(warrantyType.Days, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Gets item sales tax
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult getItemSalesTax(int id)
        {
            // Returns the item sales tax record for the given id.
            Notification notification = null;
            FenneNix.ItemSalesTax itemSalesTax = null;

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                ItemSalesTaxService service = new ItemSalesTaxService(am.AppSession);
                itemSalesTax = service.Load(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(itemSalesTax, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Gets payment method
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult getPaymentMethod(int id)
        {
            // Returns the payment method record for the given id.
            Notification notification = null;
            FenneNix.PaymentMethod paymentMethod = null;

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                PaymentMethodService service = new PaymentMethodService(am.AppSession);
                paymentMethod = service.Load(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(paymentMethod, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Gets package type
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult getPackageType(int id)
        {
            // Returns the package type record for the given id.
            Notification notification = null;
            FenneNix.PackageType packageType = null;

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                PackageTypeService service = new PackageTypeService(am.AppSession);
                packageType = service.Load(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(packageType, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region Change Status Control Code
        /// <summary>
        /// Sets a new status on the document open in session, saves it through its service, and
        /// stores it back in session. The reply also carries the document's ReloadItems flag.
        /// </summary>
        public JsonResult changeStutus(int docNo, int tranType, int statusId)
        {
            Notification notification = null;
            dynamic doc = null;
            bool reloadItems = false;

            try
            {
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(tranType);
                // docNo picks the document from session state; tranType selects its record type
                // and so its service.
                doc = SessionHelper.GetDocFromSessionState(docNo, recordType);
                // The current session is attached to the document before saving, so the service
                // works under the current user's session.
                doc.AppSession = SessionHelper.GetSessionInfo();
                doc.StatusRef = new EntityRef() { Id = statusId };

                // Read before Save, so the reply reports the flag as it stood before saving.
                reloadItems = doc.ReloadItems;
                DataServiceHelper.GetService(recordType, doc.AppSession).Save(doc);
                // The session copy is replaced only after Save returns without throwing.
                SessionHelper.SaveDocInSessionState(doc);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // myDoc carries the saved document and myValue carries the ReloadItems flag.
            return Json(new { myDoc = doc, myValue = reloadItems }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the status id of the document open in session.
        /// </summary>
        public JsonResult getStutus(int docNo, int tranType)
        {
            Notification notification = null;
            int statusId = 0;

            try
            {
                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, DataServiceHelper.GetRecordType(tranType));
                // Sales documents are skipped, so for them the reply is 0.
                if (!(doc is SalesDoc))
                    statusId = (int)doc.StatusRef.Id;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(statusId, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region Change Summary Control Code
        /// <summary>
        /// Re-renders the summary and record-info partials for the document open in session and
        /// returns both as HTML strings in JSON.
        /// </summary>
        public JsonResult UpdateSummary(int docNo, string type)
        {
            Notification notification = null;
            IDoc docSummary = null;
            try
            {
                AppPageModel model = new AppPageModel(true, false);
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(type);
                // The session document must implement IDoc; if the cast fails, the catch returns a
                // notification.
                docSummary = (IDoc)SessionHelper.GetDocFromSessionState(docNo, recordType);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // A Count document skips rendering and is returned as serialized data.
            if (docSummary is Count)
                return Json(docSummary, JsonRequestBehavior.AllowGet);

            string result = RenderPartialViewToString("~/Views/Shared/_docSummary2.cshtml", docSummary);
            // Set between the two renders, so only the record-info partial can see the flag in
            // TempData.
            TempData["IsFromUpdateSummary"] = true;
            string recordInfo = RenderPartialViewToString("~/Views/Shared/_recordInfo.cshtml", docSummary.RecordInfo);

            return Json(new { docSummaryDetails = result, recordInfo = recordInfo }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region Currencies
        [HttpPost]
        /// <summary>
        /// Gets currency exchange rate
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult GetCurrencyExchangeRate(string id)
        {
            // A missing id returns JSON null at once, with no lookup.
            if (string.IsNullOrEmpty(id))
            {
                return Json(null);
            }
            try
            {
                // A non-numeric id or a failed load is logged and also answered with null, so the
                // caller gets only the rate or null.
                Currency curr = new CurrencyService(SessionHelper.GetSessionInfo()).Load(Int32.Parse(id));
                return Json(curr.ExchangeRate);
            }
            catch(Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                return Json(null);
            }
        }
        #endregion

        #region AOId For Custom Control

        /// <summary>
        /// Looks up a record by the value of its hinted value property, given as docNo, and returns
        /// that value from the first match. It returns 0 when nothing matches.
        /// </summary>
        public JsonResult ConfirmAOId(string docNo, string recordType)
        {
            try
            {
                RecordTypeEnum l_recordType = 0;
                // The return value of TryParse is ignored; a name that does not parse leaves
                // l_recordType at the enum's zero value.
                Enum.TryParse(recordType, out l_recordType);

                int result = 0;
                dynamic service = DataServiceHelper.GetService(l_recordType, SessionHelper.GetSessionInfo());
                object modelProperty = Activator.CreateInstance(DataServiceHelper.GetType(l_recordType));
                string property = "";

                // Without an NCDisplayHint on the model type, property stays empty and the filter
                // uses an empty property name.
                var hint = modelProperty.GetType().GetCustomAttributes(typeof(NCDisplayHint), true);
                if (hint.Any())
                {
                    property = ((NCDisplayHint)hint.FirstOrDefault()).ValueProperty;
                }

                List<FilterField> filters = new List<FilterField>
                    {
                        new FilterField
                        {
                            PropertyName = property,
                            FilterValueArray = docNo
                        }
                    };
                var items = service.List(filters);
                // Only the first row matters, so the loop exits after one item.
                foreach (dynamic item in items)
                {
                    // The reflected value is a dynamic assigned to an int; a value that cannot
                    // convert throws and is answered by the catch.
                    result = item.GetType().GetProperty(property).GetValue(item, null);
                    break;
                }

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                Notification notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
                // On error the reply is the message string, not a number, so the client must check
                // which kind it received.
                return Json(notification.Message, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="recordtype"></param>
        /// <returns></returns>
        public JsonResult GetAOIdWithName(string name, string recordtype)
        {

            // An empty name answers 0 with no query.
            if (string.IsNullOrEmpty(name))
            {
                return Json(0, JsonRequestBehavior.AllowGet);
            }

            try
            {

                RecordTypeEnum l_recordType = 0;
                Enum.TryParse(recordtype, out l_recordType);

                int result = 0;
                dynamic service = DataServiceHelper.GetService(l_recordType, SessionHelper.GetSessionInfo());
                object modelProperty = Activator.CreateInstance(DataServiceHelper.GetType(l_recordType));
                string property = "";

                var hint = modelProperty.GetType().GetCustomAttributes(typeof(NCDisplayHint), true);
                if (hint.Any())
                {
                    // Matching is on the hinted text property, the visible name, rather than the
                    // value property.
                    property = ((NCDisplayHint)hint.FirstOrDefault()).TextProperty;
                }

                List<FilterField> filters = new List<FilterField>();
                dynamic items = null;
                // Bin locations are matched against their displayed form, bin name plus location
                // in parentheses; for example, name "A1 (Main)" matches bin "A1" in location
                // "Main".
                if (l_recordType == RecordTypeEnum.BinLocation)
                {
                    // Single quotes in the name are doubled so the name stays inside the SQL
                    // string literal of the where clause.
                    var localWhere = "([tblBin].[BinName] + ' (' + [tblLocations_LocID].LocLocation +')') = '" + name.Replace("'", "''") + "'";
                    items = service.ListWhere(localWhere);

                }
                else
                {
                    filters.Add(new FilterField
                    {
                        PropertyName = property,
                        FilterValueArray = name
                    });

                    items = service.List(filters);
                }
                foreach (dynamic item in items)
                {
                    // Returns the Id of the first match, whatever the hinted property is.
                    result = item.Id;
                    break;
                }

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                // Errors are answered with the message string only, as in ConfirmAOId.
                Notification notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
                return Json(notification.Message, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region Sales & Purchasing Address Ref

        /// <summary>
        /// Method to get the seq number based on the reference
        /// </summary>
        /// <param name="name">Bill To Ref Name or Address Name or Ship To Ref Name</param>
        /// <param name="parentid">ParentId</param>
        /// <param name="recordtype">RecordType</param>
        /// <returns></returns>
        public JsonResult ValidateAddressRef(string name, string parentid, string recordtype)
        {
            // Answers the sequence number of a bill-to or ship-to address found by name under a
            // parent record, or a message when the name is not found.
            Notification notification = null;
            int result = 0;

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                AddressService service = new AddressService(am.AppSession);
                // recordtype arrives as text holding the integer code of the record type; parentid
                // must also be numeric.
                RecordTypeEnum recordTypeEnum = EnumHelper<RecordTypeEnum>.ParseInt(int.Parse(recordtype));
                result = service.GetSeqNoByName(name, int.Parse(parentid), recordTypeEnum);

                // A result of 0 means no match. An empty name with a 0 result is not an error and
                // answers 0.
                if (result == 0 && !string.IsNullOrEmpty(name))
                    notification = new Notification()
                    {
                        Message = ((int)recordTypeEnum == (int)RecordTypeEnum.SalesCustomer)
                                    ? A.ValidationErrors.BillToRefNotFound
                                    : A.ValidationErrors.ShipToRefNoFound
                    };
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification.Message, JsonRequestBehavior.AllowGet);

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        #endregion
        #region Change Revision

        public JsonResult ChangeRevision(int docNo, int tranType)
        {
            // Changes the revision of the document open in session and answers the FX rate decimal
            // count that DocNoHelper returns.
            Notification notification = null;
            short fxRateDecimalCount = 0;

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(tranType);
                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, recordType);
                var docHelper = new DocNoHelper(am.AppSession);
                fxRateDecimalCount = docHelper.ChangeRevision(doc);
                // The document is written back so later calls in this session see the new
                // revision.
                SessionHelper.SaveDocInSessionState(doc);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(fxRateDecimalCount, JsonRequestBehavior.AllowGet);
        }

        #endregion

        /// <summary>
        /// Utility method to get a tooltip for item stock
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public ActionResult DetailedItemToolTip(string itemId)
        {
            // Renders an HTML tooltip describing an item, using a partial view instead of JSON.
            Notification notification = null;
            ItemDisplayModel item = null;

            int l_itemId = 0;
            // A non-numeric itemId is left at 0 instead of throwing.
            int.TryParse(itemId, out l_itemId);
            try
            {
                ItemService service = new ItemService(SessionHelper.GetSessionInfo());
                // When no record exists the model stays null and the partial view is rendered with
                // a null model.
                if (service.ExistsRecord(l_itemId))
                {
                    item = new ELVODEX.ItemDisplayModel(service.GetItemType(l_itemId));
                    item.LoadAll(l_itemId);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (notification != null)
                return RedirectToAction("Index", "notification", new { msg = SessionHelper.SaveNotificationInSession(notification) });

            return PartialView("~/Views/Shared/_ItemToolTip.cshtml", item);
        }

        #region Document Templates, Email and Printing

        public JsonResult GetTemplateId(int recordType)
        {
            Notification notification = null;
            int templateId = 0;

            try
            {
                // Answers the id of the default form template for the record type code.
                FormTemplateService service = new FormTemplateService(SessionHelper.GetSessionInfo());
                templateId = service.GetTemplateDefaultId(recordType);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(templateId, JsonRequestBehavior.AllowGet);
        }


        #endregion

        public JsonResult getIsDefaultOrPrimary(int id, int tranType, int parentId = 0)
        {
            Notification notification = null;
            bool reloadItems = false;

            try
            {
                // Asks the service for the record type named by tranType whether record id is
                // marked default or primary; parentId is not used in the lookup.
                AppPageModel am = new AppPageModel(true, false);
                dynamic service = DataServiceHelper.GetService(DataServiceHelper.GetRecordType(tranType), am.AppSession);
                // The dynamic call's result is converted to bool when it is assigned.
                reloadItems = service.GetIsDefaultOrPrimary(id);

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(reloadItems, JsonRequestBehavior.AllowGet);
        }

        #region Transaction Custom Plugins
        /// <summary>
        /// 
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public JsonResult GetEnumId(string child)
        {
            // Returns a subset of the item type options chosen by the child group name.
            Notification notification = null;

            IEnumerable<SelectListItem> allList = EnumHelper<ItemTypeEnum>.GetSelectList();
            IEnumerable<object> list = null;
            try
            {
                switch (child)
                {
                    case "FirstChild":
                        // FirstChild keeps the options whose values are 20, 30 or 40.
                        list = allList.Where<SelectListItem>(it => Convert.ToInt32(it.Value) == 30 || Convert.ToInt32(it.Value) == 20 || Convert.ToInt32(it.Value) == 40);
                        break;
                    case "SecondChild":
                        // SecondChild keeps the options whose values are 10 or 45.
                        list = allList.Where<SelectListItem>(it => Convert.ToInt32(it.Value) == 45 || Convert.ToInt32(it.Value) == 10);
                        break;
                    case "ThirdChild":
                        // ThirdChild keeps only the option whose value is 25.
                        list = allList.Where<SelectListItem>(it => Convert.ToInt32(it.Value) == 25);
                        break;
                    // Any other child value leaves list null.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // Where is deferred, so the value conversions run here in ToList, outside the try.
            return Json(list.ToList(), JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetItemType(string id)
        {
            Notification notification = null;
            int result = 0;

            try
            {
                // Answers the item type of the item group with the given id, as its integer value.
                ItemGroupService service = new ItemGroupService(SessionHelper.GetSessionInfo());
                result = (int)service.Load(Convert.ToInt32(id)).ItemType;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        #region Add Costs


        /// <summary>
        /// Creates a value adjustment that adds a cost to the document docno of type tranType. On
        /// success it answers a notification carrying the link to the new adjustment's details
        /// page.
        /// </summary>
        public JsonResult AddCost(int amount, int account, int vendor, int allocateRef, int tranType, int docno, string vendorrefNo = "")
        {
            Notification notification = null;
            // The service is created outside the try, so an exception from its constructor is not
            // turned into a notification.
            ValueAdjustmentService service = new ValueAdjustmentService(SessionHelper.GetSessionInfo());
            AddCostTypeEnum addCostType;
            ValueAdjustment resultValue = new ValueAdjustment();
            // Maps the allocation choice: 0 and any unknown value give AddOnly, 1 and 3 both give
            // Cost, and 2 gives Quantity.
            switch (allocateRef)
            {
                case 0:
                    addCostType = AddCostTypeEnum.AddOnly;
                    break;
                case 3:
                    addCostType = AddCostTypeEnum.Cost;
                    break;
                case 1:
                    addCostType = AddCostTypeEnum.Cost;
                    break;
                case 2:
                    addCostType = AddCostTypeEnum.Quantity;
                    break;
                default:
                    addCostType = AddCostTypeEnum.AddOnly;
                    break;
            }
            try
            {
                AddCostsContainer container = new AddCostsContainer
                {
                    AccountRef = new EntityRef { Id = account },
                    AddCostType = addCostType,
                    Amount = amount,
                    VendorRefNo = vendorrefNo,
                    TranType = DataServiceHelper.GetRecordType(tranType),
                    DocNo = docno
                };
                // A vendor id of 0 means no vendor, so VendorRef stays unset.
                if(vendor != 0)
                {
                    container.VendorRef = new EntityRef { Id = vendor };

                }
                resultValue = service.AddCosts(container);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            // AdditionalMessage carries the URL of the details page for the new adjustment, built
            // from its DocNo.
            notification = new Notification
            {
                AdditionalMessage = Url.Action("Details", "valueadjustment", new { id = resultValue.DocNo })
            };
            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        #endregion

        public JsonResult GetRecordTypeHelper(int tranType)
        {
            Notification notification = null;
            string recordTypeHelper = string.Empty;

            try
            {
                // Answers the record type's enum member name for a numeric transaction type.
                recordTypeHelper = DataServiceHelper.GetRecordType(tranType).ToString();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(recordTypeHelper, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Checks that account id has the expected account type. NewId reports the outcome: 0 when
        /// it matches, 1 when it does not (with a message), and -1 when an error occurs.
        /// </summary>
        public JsonResult checkAccountType(int id, string expectedType = "costofgoodssold")
        {
            Notification notification = new Notification { NewId = 0 };

            try
            {
                AppPageModel am = new AppPageModel(true, false);
                AccountService service = new AccountService(am.AppSession);
                Account account = service.Load(id);
                // The account type is lowercased before comparison, but expectedType is compared
                // as given.
                if (account.AccountType.ToLower() != expectedType)
                {
                    // Display names for both types come from the static account type list, matched
                    // on lowercased values.
                    IEnumerable<SelectListItem> accountTypes = UIHelper.GetStaticList("AccountTypeList", am.AppSession);
                    var expectedTypeName = accountTypes.Where(t => t.Value.ToLower() == expectedType.ToLower()).FirstOrDefault();
                    var currentAccountTypeName = accountTypes.Where(t => t.Value.ToLower() == account.AccountType.ToLower()).FirstOrDefault();
                    notification.Message = string.Format(Resources.UIMsgs.WrongAccountType, currentAccountTypeName.Text, expectedTypeName.Text);
                    notification.NewId = 1;
                }
            }
            catch (Exception ex)
            {
                // This catch builds the notification without logging the exception.
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
                notification.NewId = -1;
            }

            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds a message naming the reorder analysis items whose ids are in list. The wording
        /// depends on the two flags.
        /// </summary>
        public JsonResult getMessageForMissingVendorInItem(List<string> list, bool isForVendor, bool isForSuggestedQty)
        {
            Notification notification = null;
            string message = string.Empty;
            try
            {
                List<FilterField> filters = new List<FilterField>()
                {
                    new FilterField
                    {
                        PropertyName = "Id",
                        Operator = FilterOpEnum.ncIn,
                        FilterValueArray = String.Join(",",list),
                    }
                };

                List<ReorderAnalysisResultItem> items = new FenneNix.ReorderAnalysisResultItemService(SessionHelper.GetSessionInfo()).List(filters);
                // The item names are joined with commas and inserted into the chosen message.
                var itemList = String.Join(",", items.Select(i => i.ItemRef.Name));

                // isForVendor wins when both flags are set; with neither set, the missing-quantity
                // message is used.
                if (isForVendor)
                {
                    message = string.Format(Resources.MiscLabels.getMessageForMissingVendorInItem, itemList);
                }
                else if (isForSuggestedQty)
                {
                    message = string.Format(Resources.MiscLabels.getMessageForMissingSuggestedQtyItem, itemList);
                }

                else
                {
                    message = string.Format(Resources.MiscLabels.getMessageForMissingQtyItem, itemList);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(message, JsonRequestBehavior.AllowGet);
        }

        public JsonResult EncodeCustomMessage(string message)
        {
            Notification notification = null;
            string result = string.Empty;
            try
            {
                // Base64 of the UTF-8 bytes; for example, "Hi" becomes "SGk=". A null message
                // makes GetBytes throw, and that becomes a notification.
                result = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(message));
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            return Json(new { encodedString = result }, JsonRequestBehavior.AllowGet);
        }

        public JsonResult DecodeCustomMessage(string message)
        {
            Notification notification = null;
            string result = string.Empty;
            try
            {
                // The reverse of EncodeCustomMessage: "SGk=" gives back "Hi". Text that is not
                // valid Base64 throws a FormatException, reported as a notification.
                var base64EncodedBytes = Convert.FromBase64String(message);
                result = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            return Json(new { decodedString = result }, JsonRequestBehavior.AllowGet);
        }

        #endregion

        /// <summary>
        /// Lists the editor properties of a record type as value/text options for template editing.
        /// Customer advice templates get a filtered, captioned list; other templates get every
        /// property.
        /// </summary>
        public JsonResult GetProperty(int recordType, int templateType = 0)
        {

            // These two lines run before the try, so a failure here is not turned into a
            // notification.
            RecordTypeEnum recordTypeEnum = DataServiceHelper.GetRecordType(recordType);
            EmailTemplateService service = new EmailTemplateService(SessionHelper.GetSessionInfo());
            Notification notification = null;
            IEnumerable<SelectListItem> result = null;
            try
            {
                // The property units are those of the record type's editor layout, read through
                // SessionHelper.
                List<PropertyUnit> list = SessionHelper.GetPropertyUnits(recordTypeEnum, LayoutTypeEnum.Editor);
                int displayOrder = 1;

                if (templateType == (int)FormTemplateTypeEnum.CustomerAdvice)
                {
                    List<DisplayUnit> keyProperties = new List<DisplayUnit>();
                    // A model instance is created only so DataServiceHelper can read property
                    // labels from it.
                    dynamic rModule = Activator.CreateInstance(DataServiceHelper.GetType(recordTypeEnum));
                    result = new List<SelectListItem>();

                    // Units are visited in caption order, so displayOrder numbers them
                    // alphabetically starting at 1.
                    foreach (PropertyUnit unit in list.OrderBy(o => o.Caption))
                    {

                        // An entity reference is offered only through its Name child. A unit whose
                        // child property is UpdateCustomerRecord is always left out.
                        bool isAllow = !unit.IsEntityRef || unit.ChildProperty == "Name";
                        if (unit.ChildProperty == (string.Empty + "UpdateCustomerRecord"))
                            isAllow = false;
                        if (isAllow)
                        {
                            string key = unit.Key;
                            // For entity references the label is looked up by the parent property,
                            // since the key names the child.
                            if (unit.IsEntityRef)
                                key = unit.ParentProperty;
                            // The caption is the custom caption when set, else the custom field's
                            // display name or the model's property label. It falls back to
                            // DisplayName when still empty.
                            var property = new DisplayProperty
                            {
                                PropertyName = unit.Key,
                                Caption = string.IsNullOrEmpty(unit.CustomCaption)
                                                ? (unit.IsCustomField ? unit.DisplayName : DataServiceHelper.GetPropertyLabel(rModule, key))
                                                : unit.CustomCaption,
                                Required = unit.IsRequired
                            };
                            if (string.IsNullOrEmpty(property.Caption))
                                property.Caption = unit.DisplayName;
                            property.DisplayOrderToFormEdit = displayOrder++;
                            keyProperties.Add(property);
                        }
                    }
                    // Editable address-type units that are saved are grouped by parent property,
                    // and each group becomes one composite entry shown as a physical address.
                    foreach (var item in list.Where(p => !p.IsExcludeFromSave && !p.IsReadOnly
                            && (p.ParentDataType == "Address" || p.ParentDataType == "CustomerAddress" ||
                                p.ParentDataType == "PhysicalAddress" || p.ParentDataType == "VendorAddress"))
                            .GroupBy(p => p.ParentProperty))
                    {
                        var dc = new DisplayComposite
                        {
                            PropertyName = item.Key,
                            Caption = ReflectionHelper.GetResourceString(item.Key, typeof(A.PropertyNames)),
                            DisplayAs = "PhysicalAddress",
                            LabelTag = TagEnum.Omit
                        };
                        keyProperties.Add(dc);
                    }

                    // Only DisplayProperty entries become options, each with the property key as
                    // value and its caption as text.
                    foreach (var item in keyProperties.OfType<DisplayProperty>())
                    {
                        result = result.Add(new SelectListItem
                        {
                            Value = item.PropertyName,
                            Text = item.Caption
                        });
                    }
                }
                else
                {
                    // Other templates get every editor property, with DisplayName shown and Key
                    // posted.
                    result = list.Select(p => new SelectListItem {
                        Text = p.DisplayName, Value = p.Key
                    });
                }

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;

            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            return Json(result, JsonRequestBehavior.AllowGet);
        }
    }
}
