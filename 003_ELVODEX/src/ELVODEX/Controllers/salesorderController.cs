/*
 * Runs the sales-order pages of an ASP.NET MVC site: full-page actions that show, edit, create and
 * clone an order, and JSON actions that the editor page calls to change one part of an order kept
 * in session. The page actions build a SalesOrderBaseEditorModel or SalesOrderBaseDisplayModel and
 * load it. On an exception they log it, turn it into a Notification, store that in session and
 * redirect to the notification controller's Index with the returned refId. Most JSON actions
 * follow one order: read the working document from session state by doc number and record type,
 * set AppSession, apply the form values, save through the service from
 * DataServiceHelper.GetService, then write the document back to session so the next call sees the
 * change. The Edit and saveclone posts render a partial notification view on failure and redirect
 * to Details on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using ELVODEX;
using Resources;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Apart from Index, each action runs most of its work inside try/catch, so errors reach the
    /// user as Notification records rather than unhandled exceptions.
    /// </summary>
    public class salesorderController : Controller
    {
        /// <summary>
        /// Has no page of its own: sends the browser to the "fl" action of the lists controller,
        /// with the SalesOrder enum name as the type route value.
        /// </summary>
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { type = RecordTypeEnum.SalesOrder.ToString() });
        }

        #region MVC Action Methods
        /// <summary>
        /// Loads order id into an editor model. A read-only order is not opened; the user is
        /// redirected to a notice instead.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification notification = null;
            SalesOrderBaseEditorModel pageModel = null;
            try
            {
                //Create and Load the page            
                pageModel = new SalesOrderBaseEditorModel(RecordTypeEnum.SalesOrder);               
                // LoadAll must run before the read-only check and the title, since both read
                // pageModel.Data.
                pageModel.LoadAll(id);

                //Check for Readonly
                if (pageModel.Data.IsReadOnly)
                {
                    notification = pageModel.GetReadOnlyNote();
                    // Maps the {status} token in the read-only message to the Details URL for the
                    // same DocNo, so the notice can link to the view-only page.
                    notification.Links = new Dictionary<string, string> { { "{status}", Url.Action("Details", "salesorder", new { id = pageModel.Data.DocNo }) } };
                    // Returns from inside the try; the notification check below is reached only
                    // after the catch or a normal load.
                    return RedirectToAction("Index", "notification", new { refId = SessionHelper.SaveNotificationInSession(notification) });
                }   
                
                // For example, DocNo 1024 gives the enum's display value, then " - 1024".
                pageModel.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.SalesOrder) + " - " + pageModel.Data.DocNo;               
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }          
            // Set only by the catch. A redirect cannot carry the object, so it is parked in
            // session and only its refId travels in the query string.
            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { refId = SessionHelper.SaveNotificationInSession(notification) });
            }

            return View(pageModel);
        }

        /// <summary>
        /// The record type comes from the posted recordTypeId field, not a fixed SalesOrder, so the
        /// type is whatever DataServiceHelper.GetRecordType maps that id to. SaveData returns the
        /// document number used for the redirect.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification notification = null;
            // Stays 0 when SaveData throws; that path returns the notification view before docNo
            // is used.
            int docNo = 0;
            try
            {
                // Convert.ToInt32 turns a missing field (null) into 0 and throws FormatException
                // on non-numeric text, which the catch handles.
                SalesOrderBaseEditorModel pageModel = new SalesOrderBaseEditorModel(DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"])));
                docNo = pageModel.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                // On failure the notification view is rendered as a partial in this response
                // rather than stored in session and redirected to.
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notification });
            }
            // On success, for example SaveData returning 512, the browser is sent to Details with
            // id 512.
            return RedirectToAction("Details", "salesorder", new { id = docNo });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notification = null;
            // Id 0 is rejected before any load. The message is wrapped in an Exception only so
            // GetNotification can build the notice; nothing is logged on this path.
            if (id == 0)
            {
                notification = SessionHelper.GetNotification(new Exception(UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { refId = SessionHelper.SaveNotificationInSession(notification) });
            }
            SalesOrderBaseDisplayModel pageModel = null;
            try
            {
                //Create and Load the page            
                pageModel = new SalesOrderBaseDisplayModel(RecordTypeEnum.SalesOrder);
                pageModel.LoadAll(id);

                pageModel.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue( RecordTypeEnum.SalesOrder) + " - " + pageModel.Data.DocNo; 

                // A loaded DocNo of 0 is treated as a deleted record. The throw lands in the catch
                // below, so the user sees RecordHasBeenDeleted formatted with the type's display
                // name and the requested id.
                if (pageModel.Data.DocNo == 0)
                {
                    throw new Exception(string.Format(UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.SalesOrder), id));
                }
                Menu menu = UIHelper.GetMenu(73);
                pageModel.SetShowEdit(menu, false);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { refId = SessionHelper.SaveNotificationInSession(notification) });
            }
            return View(pageModel);
        }

        /// <summary>
        /// Builds an editor that shows only a CustomerRef picker on a blank order. Posting the
        /// chosen customer goes to Add(int docNo).
        /// </summary>
        [HttpGet]
        public ActionResult Add()
        {
            Notification notification = null;
            SalesOrderBaseEditorModel pageModel = null;
            try
            {
                //Create and Load the page            
                pageModel = new SalesOrderBaseEditorModel(RecordTypeEnum.SalesOrder);   
                //Check role
                pageModel.CheckRole(true);                

                // A fresh list replaces any containers, so only the one built below is shown.
                // LoadPropertyUnits runs for the Editor layout after that container is in place.
                pageModel.DisplayContainers = new List<DisplayContainer>();
                pageModel.LoadQuickLinks();               
                
                // One container at display order 1 holding a single property, CustomerRef, at
                // column 1 row 1 with its label hidden.
                var pc = new PropertiesContainer { DisplayOrder = 1, DisplayUnits = new List<DisplayUnit> { new DisplayProperty { Column = 1, Row = 1, PropertyName = "CustomerRef", ShowLabel = false } } };
                pageModel.DisplayContainers.Add(pc);
                pageModel.LoadPropertyUnits(LayoutTypeEnum.Editor);

                //Blank SalesOrder
                pageModel.Data = new SalesOrder();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { refId = SessionHelper.SaveNotificationInSession(notification) });
            }
            return View(pageModel);
        }

        /// <summary>
        /// This overload has no verb attribute. For GET requests MVC prefers the [HttpGet] overload
        /// because it carries a selector, so this one serves the other verbs.
        /// ValidateAntiForgeryToken then requires the form token.
        /// </summary>
        [ValidateAntiForgeryToken]
        public ActionResult Add(int docNo)
        {
            Notification notification = null;
            SalesOrderBaseEditorModel pageModel = null;
            try
            {
                // int.Parse throws on a missing or non-numeric CustomerRef value; the catch turns
                // that into a notification.
                var customerId = int.Parse(Request.Form["CustomerRef"]);
                var service = new CustomerOrLeadService(SessionHelper.GetSessionInfo());
                var customer = service.Load(customerId);
                // A lead cannot get an order. Only a loaded record with IsLead false continues,
                // otherwise the ConvertToCustomer message is shown.
                if (customer.IsLead)
                {
                    throw new Exception(UIMsgs.ConvertToCustomer);
                }
                pageModel = new SalesOrderBaseEditorModel(RecordTypeEnum.SalesOrder);
                // ApplyCustomer is called before LoadAll. AddFromCustomer makes the same two
                // calls, with 0 as the document number.
                pageModel.ApplyCustomer(customerId);
                pageModel.LoadAll(docNo);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { refId = SessionHelper.SaveNotificationInSession(notification) });
            }
            // The new order is shown in the Edit view, the same form used for existing orders.
            return View("Edit", pageModel);
        }

        [HttpGet]
        public ActionResult AddFromCustomer(int custId)
        {
            Notification notification = null;
            SalesOrderBaseEditorModel pageModel = null;
            try
            {
                //Create and Load the page            
                pageModel = new SalesOrderBaseEditorModel(RecordTypeEnum.SalesOrder);
                pageModel.ApplyCustomer(custId);
                // Unlike Details, which rejects id 0, this passes 0 to LoadAll. There is no lead
                // check on this path.
                pageModel.LoadAll(0);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { refId = SessionHelper.SaveNotificationInSession(notification) });
            }
            return View("Edit", pageModel);
        }
        #endregion

        #region Ajax Methods
        /// <summary>
        /// Returns, as JSON, a SalesOrder in which only the ship address fields are filled. The
        /// service is chosen from the record-type id in type and called dynamically, so
        /// Load(custId, id) binds at run time. A binding failure throws and is caught like any
        /// other error.
        /// </summary>
        [HttpGet]
        public JsonResult getAddress(int type, int custId, int id)
        {
            Notification notification = null;
            var so = new SalesOrder();
            try
            {
                var recordType = DataServiceHelper.GetRecordType(type);

                dynamic custService = DataServiceHelper.GetService(recordType, SessionHelper.GetSessionInfo());
                so.ShipAddress = custService.Load(custId, id);
                // If Load returns null, ShipToRef stays unset and the JSON carries a null address.
                if (so.ShipAddress != null)
                {
                    so.ShipToRef = new EntityRef { Id = id, Name = so.ShipAddress.Name };
                }


            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                // AllowGet is needed because MVC's Json result refuses GET requests by default,
                // and this action is GET-only.
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(so, JsonRequestBehavior.AllowGet);

        }

        //Apply Shipping Method and recalc the Doc
        public JsonResult UpdateShipMethod(FormCollection formCollection)
        {
            // Sets the shipping method and cost on the session copy of the document, saves it and
            // stores it back in session.
            Notification notification = null;
            AppPageModel pageModel = null;
            try
            {
                // The page model is used here only for its AppSession.
                pageModel = new AppPageModel(true);
                var docTranTypeId = Convert.ToInt32(formCollection["TranType"]);
                var docId = Convert.ToInt32(formCollection["DocNo"]);
                // An empty or missing ShipMethodRef or ShipAmount becomes 0. ShipAmount goes
                // through Convert.ToDecimal with the current culture.
                var shipMethodId = !string.IsNullOrEmpty(formCollection["ShipMethodRef"]) ? Convert.ToInt32(formCollection["ShipMethodRef"]) : 0;
                var shipCost = !string.IsNullOrEmpty(formCollection["ShipAmount"]) ? Convert.ToDecimal(formCollection["ShipAmount"]) : 0;
                // A positive cost needs a method. For example, ShipAmount "12.50" with an empty
                // ShipMethodRef throws, while a cost of 0 passes with no method.
                if (shipCost > 0 && shipMethodId == 0)
                {
                    throw new Exception(ValidationErrors.ShippingEstimatorRequiredShipMethod);
                }
                //Check Doc type
                var recordType = DataServiceHelper.GetRecordType(docTranTypeId);

                //Get the Doc from the session
                dynamic order = SessionHelper.GetDocFromSessionState(docId, recordType);
               
                order.AppSession = pageModel.AppSession;
                // Applied after AppSession is set and before Save, so the save sees the posted
                // values.
                FormParsingHelper.ParseAndUpdateWithFormCollection(order, formCollection, null);

                //Save the Sales Order
                dynamic service = DataServiceHelper.GetService(recordType, pageModel.AppSession);
                service.Save(order);

                // Written back after a successful save, so the next call that reads this document
                // from session works on the updated state.
                SessionHelper.SaveDocInSessionState(order);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // Success is signalled by the number 1; on failure the caller gets a notification
                // object instead.
                return Json(1, JsonRequestBehavior.AllowGet);
            }
        }

        //Apply Discount and recalc the Doc
        public JsonResult UpdateDiscount(FormCollection formCollection)
        {
            // Sets or clears the document-level discount and its sales tax code, then saves the
            // document and stores it back in session, the same way UpdateShipMethod does.
            Notification notification = null;
            AppPageModel pageModel = null;
            try
            {
                pageModel = new AppPageModel(true);
                var docTranTypeId = Convert.ToInt32(formCollection["TranType"]);
                var docId = Convert.ToInt32(formCollection["DocNo"]);
                //Check Doc type
                var recordType = DataServiceHelper.GetRecordType(docTranTypeId);

                //Get the Doc from the session                
                dynamic so = SessionHelper.GetDocFromSessionState(docId, recordType);
                decimal discountAmt=0, discountRate=0;
                string salesTaxId=string.Empty;
                so.AppSession = pageModel.AppSession;                
                // An empty DiscountRef clears the discount. The field must be present, because its
                // Length is read directly.
                string discountIdS = formCollection["DiscountRef"];
                // Convert.ToBoolean maps a missing value to false, parses "true" and "false", and
                // throws on other text.
                bool discountByAmount=Convert.ToBoolean(formCollection["byAmount"]);
                if (discountIdS.Length > 0)
                {
                    discountAmt = Convert.ToDecimal(formCollection["DiscountAmount"]);
                    // The form sends a percentage. For example, "15" is stored as 0.15.
                    discountRate = Convert.ToDecimal(formCollection["DiscountRate"]) / 100;
                    salesTaxId = formCollection["DiscountSalesTaxCodeRef"];
                    so.DiscountRef = new EntityRef { Id = Convert.ToInt32(discountIdS) };
                }
                else {
                    // When the discount is cleared, amount and rate stay 0 and salesTaxId stays
                    // empty, so the tax code is cleared below as well.
                    so.DiscountRef = null;
                }
                so.DiscountIsByAmount = discountByAmount;
                so.DiscountRate = discountRate;
                so.DiscountAmount = discountAmt;
                // An empty tax code becomes a null reference. Otherwise a reference is built that
                // carries only the numeric Id.
                if (salesTaxId.Length == 0)
                {
                    so.DiscountSalesTaxCodeRef = null;
                }
                else
                {
                    so.DiscountSalesTaxCodeRef = new EntityRef { Id = Convert.ToInt32(salesTaxId) };
                }
                //Save the Sales Order
                dynamic service = DataServiceHelper.GetService(recordType, pageModel.AppSession);
                service.Save(so);

                SessionHelper.SaveDocInSessionState(so);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(1, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Sets or clears the item sales tax code on the session document, then saves it and stores
        /// it back in session.
        /// </summary>
        public JsonResult UpdateItemSalesTax(FormCollection formCollection)
        {
            Notification notification = null;
            AppPageModel pageModel = null;
            try
            {
                pageModel = new AppPageModel(true);
                var docTranTypeId = Convert.ToInt32(formCollection["TranType"]);
                var docId = Convert.ToInt32(formCollection["DocNo"]);
                //Check Doc type
                var recordType = DataServiceHelper.GetRecordType(docTranTypeId);

                //Get the Doc from the session                
                dynamic so = SessionHelper.GetDocFromSessionState(docId, recordType);
                                
                so.AppSession = pageModel.AppSession;
                string salesTaxId = formCollection["ItemSalesTaxRef"];
                // An empty ItemSalesTaxRef clears the code; a numeric one becomes an EntityRef
                // holding only the Id.
                if (salesTaxId.Length == 0)
                {
                    so.ItemSalesTaxRef = null;
                }
                else
                {
                    so.ItemSalesTaxRef = new EntityRef { Id = Convert.ToInt32(salesTaxId) };
                }
                //Save the Sales Order
                dynamic service = DataServiceHelper.GetService(recordType, pageModel.AppSession);
                service.Save(so);

                SessionHelper.SaveDocInSessionState(so);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(1, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Asks the service for docType whether the terms can move from oldTermId to newTermId. No
        /// session document is read or changed. The type is parsed with EnumHelper.ParseInt rather
        /// than DataServiceHelper.GetRecordType.
        /// </summary>
        public JsonResult CanChangeTerms(int docNo, int oldTermId, int newTermId,int docType)
        {
            Notification notification = null;
            bool canChangeTerms = false;
            try
            {
                AppPageModel pageModel = new AppPageModel(true);
                dynamic service = DataServiceHelper.GetService(EnumHelper<RecordTypeEnum>.ParseInt(docType), pageModel.AppSession);                
                canChangeTerms = service.CanChangeTerms(docNo, oldTermId, newTermId);     

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // The boolean answer from the service. If that call fails, the notification is
                // returned instead.
                return Json(canChangeTerms, JsonRequestBehavior.AllowGet);
            }
        }

        //Validate Customer PO
        public JsonResult validateCustomerPO(int docNo, int customerId, string customerPo)
        {
            // Checks a customer PO against the customer's other orders. The UniqueCustPO
            // preference decides whether a clash is an error or only a warning the user can
            // accept.
            Notification notification = null;
            // The reply shape when no clash is found: Id 0 and an empty Description.
            EntityRef result = new EntityRef { Id = 0, Description = "" };
            try
            {
                AppPageModel pageModel = new AppPageModel(true);
                // Defaults to false, so without the preference a duplicate only warns.
                dynamic enforceUnique = SessionHelper.GetPrefValue("UniqueCustPO", typeof(bool), false);
                var service = new SalesOrderService(pageModel.AppSession);
                var dupDoc = service.CheckUniquenessOfCustomerPO(docNo, customerId, customerPo);
                // dupDoc 0 means no clash. When enforced, -1 means a required PO is missing and
                // any other value is the clashing document. When not enforced, a positive value,
                // for example 1057, returns Id 1057 with the message plus DoYouWantToContinue, and
                // a negative value returns the empty result.
                if (dupDoc != 0)
                {
                    if (enforceUnique)
                    {
                        if (dupDoc == -1)
                        {
                            throw new UIException(string.Format(ValidationErrors.Required, PropertyNames.CustomerPO));
                        }
                        else
                        {
                            throw new UIException(string.Format(ValidationErrors.CustomerPOUsed, dupDoc));
                        }
                    }
                    else if (dupDoc > 0)
                    {
                        result.Description = string.Format(ValidationErrors.CustomerPOUsed, dupDoc) + " " + UIMsgs.DoYouWantToContinue;
                        result.Id = dupDoc;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(result, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Sets one property, named by propertyName, to value on each listed line of the session
        /// document, then stores the document back in session.
        /// </summary>
        public JsonResult applyBatchActionsToItems(int docNo, int tranType, string propertyName, int[] lineIds, string value)
        {
            Notification notification = null;
            // Always true when the action succeeds; failures return a notification instead.
            bool result = true;
            try
            {
                AppPageModel pageModel = new AppPageModel(true);
                var salesDoc = (SalesOrderBase)SessionHelper.GetDocFromSessionState(docNo, EnumHelper<RecordTypeEnum>.ParseInt(tranType));
                salesDoc.AppSession = pageModel.AppSession;
                for (int i = 0; i < lineIds.Length; i++)
                {
                    // First throws if an id is not among LineItems. The catch then runs, and the
                    // SaveDocInSessionState call after the loop is skipped.
                    var item = salesDoc.LineItems.Where(l => l.Id == lineIds[i]).First();
                    // Only regular lines are changed; any other line type in lineIds is passed
                    // over.
                    if (item is RegularSalesOrderLineItem)
                    {
                        var lineItem = (RegularSalesOrderLineItem)item;
                        // IsLoaded is true only while the value is set and the line is saved back
                        // into the document.
                        lineItem.IsLoaded = true;
                        // propertyName may name a nested property. The value is passed on as the
                        // raw string from the request.
                        DataServiceHelper.SetNestedPropertyValue(lineItem, propertyName, value);
                        salesDoc.SaveRegularSalesOrderLineItem(lineItem);
                        lineItem.IsLoaded = false;
                    }
                }
                SessionHelper.SaveDocInSessionState(salesDoc);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(result, JsonRequestBehavior.AllowGet);
            }
        }


        /// <summary>
        /// Deletes record id of type type, then reloads sales order salesdocNo from the service and
        /// replaces its session copy, so the editor's copy reflects the deletion.
        /// </summary>
        public JsonResult DeleteShipDoc(int type, int id, int salesdocNo)
        {
            Notification notification = null;
            AppPageModel pageModel = null;
            try
            {
                pageModel = new AppPageModel(true);
                var recordType = DataServiceHelper.GetRecordType(type);
                ListModelHelper.DeleteRecord(recordType, pageModel.AppSession, id);
                // Call the saved method to reload the shippingdoc in the saledoc
                var service = DataServiceHelper.GetService(RecordTypeEnum.SalesOrder, pageModel.AppSession);
                var salesDoc = service.LoadAll(salesdocNo);
                SessionHelper.SaveDocInSessionState(salesDoc);
                // Unlike the other JSON actions, this one returns a Notification on success too,
                // typed SaveResult so the caller can tell it from an error.
                notification = new Notification { Message = UIMsgs.RecordDeleted, Type = NotificationTypeEnum.SaveResult, Layout = LayoutEnum.None };
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                // The error notice is built from ex.Message directly rather than through
                // GetNotification.
                notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
            }
            return Json(notification, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region Clone
        /// <summary>
        /// Opens a copy of order id in the Edit view. The copy gets a new DocNo from DocNoHelper,
        /// an empty CustomerPO and a fresh RecordInfo, but nothing is saved here.
        /// </summary>
        public ActionResult clone(int id)
        {
            Notification notification = null;
            SalesOrderBaseEditorModel pageModel = null;
            SessionInfo si = SessionHelper.GetSessionInfo();
            DocNoHelper docNoHelper = new DocNoHelper(si);
            try
            {
                var service = new SalesOrderService(si);
                //Create and Load the page            
                pageModel = new SalesOrderBaseEditorModel(RecordTypeEnum.SalesOrder);
                pageModel.LoadAll(id);

                //Reset the salesDoc

                pageModel.Data.DocNo = docNoHelper.GetDocNo(true, id, RecordTypeEnum.SalesOrder);
                pageModel.Data.CustomerPO = string.Empty;
                // A new RecordInfoDetail, so the copy does not show the source order's record
                // details.
                pageModel.Data.RecordInfo = new RecordInfoDetail();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { refId = SessionHelper.SaveNotificationInSession(notification) });
            }

            // Set only on the success path. TempData holds these values for the view rendered
            // next, while saveclone reads OriginalSODocNo from the posted form.
            TempData["IsForClone"] = true;
            TempData["OriginalSODocNo"] = id;
            return View("Edit", pageModel);
        }

        /// <summary>
        /// Saves a clone. The new header starts as a property copy of the stored original, the
        /// posted form values are applied on top, and the original's line items are then handed to
        /// CloneService.
        /// </summary>
        [HttpPost][ValidateAntiForgeryToken]
        public ActionResult saveclone(FormCollection formCollection)
        {
            SalesOrderBaseEditorModel pageModel = new SalesOrderBaseEditorModel(RecordTypeEnum.SalesOrder);
            Notification notification = null;
            int docNumber = 0;
            SessionInfo si = SessionHelper.GetSessionInfo();
            SalesOrderService service = new SalesOrderService(si);
            DocStatusService docStatusService = new DocStatusService(si);
            try
            {
                pageModel = new SalesOrderBaseEditorModel(DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"])));
                DateIntervalInfo dateIntervalInfo = new DateIntervalInfo(si);
                Convert.ToInt32(formCollection["DocNo"]);
                int originalSODocNo = Convert.ToInt32(formCollection["OriginalSODocNo"]);

                // The source is reloaded by the posted OriginalSODocNo. For example, 300 gives
                // LoadAll(300), not the model shown in the form.
                SalesOrder originalSo = service.LoadAll(originalSODocNo);

                //Clone the Parent
                SalesOrder so = new SalesOrder();
                ReflectionHelper.CopyCommonProperties<SalesOrder, SalesOrder>(originalSo, so);
                // Loaded first, because ParseFormsCollection needs
                // pageModel.CustomFieldDefinitions.
                pageModel.GetCustomFieldSchema();
                FormParsingHelper.ParseFormsCollection(so, formCollection, pageModel.CustomFieldDefinitions);
                // A fresh LinkedDocInfo and IsNew true, so the save stores the copy as a new
                // order.
                so.LinkedDocRef = new LinkedDocInfo();
                so.IsNew = true;

                // A new list holding the original's line item objects. It is filled before the
                // save and used only by CloneService after it.
                List<LineItem> clonedLineItems = new List<LineItem>();
                clonedLineItems.AddRange(originalSo.LineItems);

                DocStatus newDocStatus = docStatusService.LoadDefault(RecordTypeEnum.SalesOrder, StatusTypeEnum.Processing); // a new order's first status
                // The status reference carries only the Id of the default Processing status.
                so.StatusRef = new EntityRef { Id = newDocStatus.Id };

                dateIntervalInfo.InitializeDates(so);
                // CloneOnly mode is set on the service before Save. The DocNo of the saved result
                // is kept for the redirect.
                service.SaveMode = SaveModeEnum.CloneOnly;
                docNumber = service.Save(so).DocNo;
                // Reset after the save, before CloneService gets the saved header and the line
                // items.
                so.IsNew = false;

                DataServiceHelperExtenstions.CloneService(so, clonedLineItems, si);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notification });
            }
            // On success the browser goes to Details of the new number; failures render the
            // partial notification view, as Edit's post does.
            return RedirectToAction("Details", "salesorder", new { id = docNumber });
        }
        #endregion
    }
}
