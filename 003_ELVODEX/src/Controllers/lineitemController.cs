/*
 * Handles line items on transaction documents: opening one for editing, saving posted edits, and
 * adding or deleting lines. Edit sends each line type either to another controller's action or to
 * a view built from a model loaded by GetModel. The form-post actions share one pattern: read
 * docNo, tranType and lineId from the form, build a type-specific edit model, call SaveData, then
 * redirect to the parent document's details page. The JSON actions add an item to a document, save
 * it, or delete a line from a document kept in session state, and then write that document back.
 * Exceptions caught in the try blocks are logged and turned into a Notification, which is either
 * shown through the notification controller or returned as JSON.
 */
using System;
using System.Web.Mvc;

using FenneNix;

namespace ELVODEX.Controllers
{
    public partial class lineitemController : RenderToStringController
    {
        #region http request

        /// <summary>
        /// Routing compares lineType with exact, case-sensitive string matches in order. Kit,
        /// configured-BOM and style lines, both sales and purchase, go to the wizard controllers
        /// with show = 0. Repair and work order components go to their own controllers.
        /// RepairOrderLineItem returns null, and any other type falls through to the generic model
        /// load.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int docNo, int tranType, int lineId, string lineType)
        {
            // A non-null notification later in the method is the only sign that loading failed.
            Notification notification = null;

            dynamic doc = null;

            if (lineType == "KitSalesOrderLineItem" || lineType == "ConfigBOMSalesOrderLineItem")
            {
                // The route values carry tranType, docNo and lineId so the wizard can find the
                // same line on the same document.
                return RedirectToAction("doc", "kitwizard", new { tranType = tranType, docNo = docNo, lineId = lineId, show = 0 });
            }
            else if (lineType == "StyleSalesOrderLineItem" || lineType == "StyleSalesOrderSelection")
            {
                return RedirectToAction("doc", "stylewizard", new { tranType = tranType, docNo = docNo, lineId = lineId, show = 0 });
            }
            else if (lineType == "StylePurchaseOrderLineItem" || lineType == "StylePurchaseOrderSelection")
            {
                return RedirectToAction("doc", "stylewizard", new { tranType = tranType, docNo = docNo, lineId = lineId, show = 0 });
            }
            else if (lineType == "RepairOrderLineItem")
            {
                // No redirect or view is built for this line type; the action returns null at
                // once.
                return null;
            }
            else if (lineType == "RepairOrderItemComponent")
            {
                return RedirectToAction("EditRepairItemComponent", "repairorder", new { tranType = tranType, docNo = docNo, lineId = lineId, show = 0 });
            }
            else if (lineType == "WorkOrderComponent")
            {
                // Unlike the other redirects, this one passes no show value.
                return RedirectToAction("EditWorkOrderComponent", "workorder", new { tranType = tranType, docNo = docNo, lineId = lineId });
            }
            #region for all other type of records
            try
            {
                // GetModel builds the model from all four inputs. LoadAll then fills it for this
                // single lineId. If either call throws, doc may stay null or be partly loaded, and
                // the notification path below is taken.
                doc = GetModel(docNo, tranType, lineId, lineType);
                doc.LoadAll(lineId);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                // LayoutEnum.App is used here and by the sales and purchase save actions. The
                // ship, receive, transfer and adjustment saves use LayoutEnum.None.
                notification = SessionHelper.GetNotification(ex, LayoutEnum.App);
            }
            if (notification != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            // The view name is the model's Type lowercased. For example, a Type of
            // SalesOrderLineItem renders the view "salesorderlineitem".
            return View(doc.Type.ToString().ToLower(), doc);
            #endregion
        }

        /// <summary>
        /// salesorderlineitem View Function
        /// </summary>
        /// <returns></returns>
        public ActionResult Salesorderlineitem(FormCollection form)
        {
            Notification notification = null;  // error notifications
            SalesOrderLineItemEditModel model = null;

            // Convert.ToInt32 returns 0 for a missing key. A non-numeric value throws before the
            // try block, so that failure is not turned into a notification.
            int docNo = Convert.ToInt32(form["docNo"]);
            int tranType = Convert.ToInt32(form["tranType"]);
            int lineId = Convert.ToInt32(form["lineId"]);

            try
            {
                // The record type is parsed from the posted integer. SaveData then applies the
                // whole form to the line loaded for docNo and lineId.
                model = new SalesOrderLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId, false);
                model.SaveData(form);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.App);
            }

            // 3. Return View
            if (notification != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });

            // Only the Quote record type redirects to the quote controller; every other type
            // redirects to salesorder details.
            string type = "salesorder";
            if (model.TranType == RecordTypeEnum.Quote)
                type = "quote";
            // ParentId is read after SaveData, so it is whatever the saved model holds.
            return RedirectToAction("details", type, new { id = model.ParentId });
        }
        public ActionResult Purchaseorderlineitem(FormCollection form)
        {
            Notification notification = null;  // error notifications
            PurchaseOrderLineItemEditModel model = null;

            int docNo = Convert.ToInt32(form["docNo"]);
            int tranType = Convert.ToInt32(form["tranType"]);
            int lineId = Convert.ToInt32(form["lineId"]);

            try
            {
                model = new PurchaseOrderLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId, false);
                model.SaveData(form);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.App);
            }

            // 3. Return View
            if (notification != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });

            // Every successful save redirects to purchaseorder details, whatever tranType was
            // posted.
            return RedirectToAction("details", "purchaseorder", new { id = model.ParentId });
        }
        [HttpPost]
        public ActionResult Shipdoclineitem(FormCollection form)
        {
            Notification notification = null;  // error notifications
            ShipDocLineItemEditModel model = null;

            int docNo = Convert.ToInt32(form["docNo"]);
            int tranType = Convert.ToInt32(form["tranType"]);
            int lineId = Convert.ToInt32(form["lineId"]);

            try
            {
                model = new ShipDocLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId, false);
                model.SaveData(form);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });

            // The target controller is the name of the model's TranType enum member, lowercased.
            // It can therefore differ for each document type sharing this line model.
            return RedirectToAction("details", model.TranType.ToString().ToLower(), new { id = model.ParentId });
        }
        //for shipreceiptlineitem
        [HttpPost]
        public ActionResult Receiverlineitem(FormCollection form)
        {
            Notification notification = null;  // error notifications
            ReceiverLineItemEditModel model = null;

            int docNo = Convert.ToInt32(form["docNo"]);
            int tranType = Convert.ToInt32(form["tranType"]);
            int lineId = Convert.ToInt32(form["lineId"]);

            try
            {
                model = new ReceiverLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId, false);
                model.SaveData(form);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });

            // As with ship documents, the controller name comes from the model's TranType,
            // lowercased.
            return RedirectToAction("details", model.TranType.ToString().ToLower(), new { id = model.ParentId });
        }
        //for transferlineitem
        [HttpPost]
        public ActionResult Transferlineitem(FormCollection form)
        {
            Notification notification = null;  // error notifications
            TransferLineItemEditModel model = null;

            int docNo = Convert.ToInt32(form["docNo"]);
            int tranType = Convert.ToInt32(form["tranType"]);
            int lineId = Convert.ToInt32(form["lineId"]);

            try
            {
                model = new TransferLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId, false);
                model.SaveData(form);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });

            return RedirectToAction("details", model.TranType.ToString().ToLower(), new { id = model.ParentId });
        }
        //for adjustmentlineitem
        [HttpPost]
        public ActionResult Adjustmentlineitem(FormCollection form)
        {
            Notification notification = null;  // error notifications
            AdjustmentLineItemEditModel model = null;

            int docNo = Convert.ToInt32(form["docNo"]);
            int tranType = Convert.ToInt32(form["tranType"]);
            int lineId = Convert.ToInt32(form["lineId"]);

            try
            {
                model = new AdjustmentLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId, false);
                model.SaveData(form);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });

            // This model exposes TransactionType rather than TranType, and it is lowercased in the
            // same way to name the details controller.
            return RedirectToAction("details", model.TransactionType.ToString().ToLower(), new { id = model.ParentId });
        }
        /// <summary>
        /// for ValueAdjustmentLineItem
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ValueAdjustmentLineItem(FormCollection form)
        {
            Notification notification = null;  // error notifications
            ValueAdjustmentLineItemEditModel model = null;

            int docNo = Convert.ToInt32(form["docNo"]);
            int tranType = Convert.ToInt32(form["tranType"]);
            int lineId = Convert.ToInt32(form["lineId"]);

            try
            {
                // This constructor takes only three arguments; the other save actions pass a
                // fourth argument of false.
                model = new ValueAdjustmentLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
                model.SaveData(form);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });

            return RedirectToAction("details", model.TransactionType.ToString().ToLower(), new { id = model.ParentId });
        }

        #endregion

        #region json

        /// <summary>
        /// Decides whether an item can go straight onto the document or must go through a wizard.
        /// The message code 0 means add directly, 1 means kit or configurable, and 2 means style.
        /// The style group check comes first, so a style item that is also a kit gets 2.
        /// </summary>
        public JsonResult AddItemToDoc(int id, int docNo, int tranType, int parentId)
        {
            AddItemToDocModel model = null;
            Notification notification = null;

            try
            {
                RecordTypeEnum rt = EnumHelper<RecordTypeEnum>.ParseInt(tranType);

                model = new AddItemToDocModel(docNo, rt);

                var ds = new ItemService(model.AppSession);
                Item item = ds.Load(id);

                int message = 0;

                if (item.ItemGroupRef.Id == SystemConsts.StyleItemGroupId)
                    message = 2;

                else if (item.Type == ItemTypeEnum.Kit)
                    message = 1;

                else if (item.Type == ItemTypeEnum.Service)
                {
                    // Service items count as configurable only on sales orders and quotes. On any
                    // other record type they are added directly.
                    if (rt == RecordTypeEnum.SalesOrder || rt == RecordTypeEnum.Quote)
                    {
                        if (ds.IsConfigurable(id))
                        {
                            message = 1;
                        }
                    }
                }


                if (message == 0)
                {
                    // Only directly addable items reach model.Add. The caller's parentId is stored
                    // on the resulting Data.
                    model.Add(id);
                    model.Data.ParentId = parentId;
                }
                else
                {
                    // The client receives a Notification rather than item data. Message is "kit"
                    // or "style", and NewId carries the matching code of 1 or 2.
                    Notification nt = new Notification();
                    if (message == 1)
                    {
                        nt.Message = "kit";
                        nt.NewId = 1;
                    }
                    else
                    {
                        nt.Message = "style";
                        nt.NewId = 2;
                    }
                    notification = nt;
                }
                // This check runs after either branch above. When a lot, serial or bin must be
                // filled, the line is saved at once and the caller is sent to the line's edit
                // address. TempData asks that page to open on the bins or lots tab.
                if (model.FillLotOrSerialIsRequired)
                {
                    // For credit memos this shortcut is skipped, and the action falls through to
                    // return the unsaved item data.
                    if (rt != RecordTypeEnum.CreditMemo) //returns not into the bin anymore
                    {
                        TempData["FocusOnBinsOrLotsTab"] = true;
                        var lineItem = model.Save();
                        return GetRedirectUrl(docNo, tranType, lineItem.Id, model.LineItemType.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // On success the response is the prepared item data, not a saved line.
            return Json(model.Data, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Reads its keys as "DocNo" and "TranType", capitalised, unlike the lower-case keys the
        /// form-post actions read. The rest of the form is mapped onto a new ItemToAdd before
        /// saving.
        /// </summary>
        public JsonResult SaveItemToDoc(FormCollection formCollection)
        {
            Notification notification = null;  // error notifications
            LineItem lineItem = null;
            AddItemToDocModel model = null;

            try
            {

                int docNo = Convert.ToInt32(formCollection["DocNo"]);
                int tranType = Convert.ToInt32(formCollection["TranType"]);
                RecordTypeEnum recordType = EnumHelper<RecordTypeEnum>.ParseInt(tranType);

                model = new AddItemToDocModel(docNo, recordType);

                model.Data = new ItemToAdd();
                FormParsingHelper.ParseFormsCollection(model.Data, formCollection);
                
                //the price can be empty 
                if (recordType == RecordTypeEnum.Quote || recordType == RecordTypeEnum.SalesOrder)
                {
                    // On quotes and sales orders, when the form has no Price key, a non-empty
                    // PriceLevelRef value is written into Price through a nested property path.
                    // When Price is present, or PriceLevelRef is empty, nothing is copied.
                    if (formCollection["Price"] == null)
                    {
                        string tmp = formCollection["PriceLevelRef"];
                        if (tmp != null && !string.IsNullOrEmpty(tmp))
                        {
                            DataServiceHelper.SetNestedPropertyValue(model.Data, "Price", tmp);
                        }
                    }
                }

                lineItem = model.Save();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // GetNotification is asked for the Public layout, but the returned notification's
                // Layout is then overwritten with None.
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);

            // A save can succeed but still flag that a bin, lot or serial is required. In that
            // case the response is the edit address for the new line, with the bins or lots tab
            // focused.
            if (model.ErrorCode == ErrorCodeEnum.BinOrLotSerialIsRequired)
            {
                TempData["FocusOnBinsOrLotsTab"] = true;
                return GetRedirectUrl(model.DocNo, (int)model.TranType, lineItem.Id, model.LineItemType.ToString());
            }

            // The flag is reset to false so that a value left in TempData does not focus the tab
            // on a later edit.
            TempData["FocusOnBinsOrLotsTab"] = false;
            return Json(lineItem, JsonRequestBehavior.AllowGet);


        }


        /// <summary>
        /// Deletes a line from the document held in session state and returns the caller's paging
        /// object adjusted for one fewer record.
        /// </summary>
        public JsonResult DeleteLine(int docNo, int tranType, int lineId, string lineType, Paging paging)
        {
            Notification notification = null;  // error notifications
            AppPageModel model = null;

            try
            {
                model = new AppPageModel(true, false);

                RecordTypeEnum type = DataServiceHelper.GetRecordType(tranType);

                // The role check yields an empty string when deletion is allowed. Any other text
                // is thrown, so it reaches the client as the notification message.
                string checkRoleDeleteMsg = SessionHelper.GetCheckRoleDeleteMsg(model.AppSession.RoleId, GetLineItemRecordType(lineType));

                if (checkRoleDeleteMsg.Length > 0)
                    throw new Exception(checkRoleDeleteMsg);

                // The document comes from session state rather than being loaded fresh. It is
                // given the current AppSession before any delete method runs.
                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, type);
                doc.AppSession = model.AppSession;

                // Work orders, including direct ones, delete a component. Repair orders are cast
                // and delete a repair item component. Every other type calls DeleteLine on the
                // dynamic document.
                if (type == RecordTypeEnum.WorkOrder || type == RecordTypeEnum.WorkOrderDirect)
                    doc.DeleteWorkOrderComponent(lineId);
                else if (type == RecordTypeEnum.RepairOrder)
                    ((RepairOrder)doc).DeleteRepairOrderItemComponent(lineId);
                else
                    doc.DeleteLine(lineId);

                // The changed document is written back to session so later requests see the
                // deletion.
                SessionHelper.SaveDocInSessionState(doc);

                //manipulate with the navigation Object
                paging.TotalRecords -= 1;
                // This clamps the current page after the count drops. For example, if
                // NumberOfPages falls from 3 to 2 while PageNumber is 3, PageNumber becomes 2.
                if (paging.NumberOfPages < paging.PageNumber)
                {
                    paging.PageNumber = paging.NumberOfPages;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                // The notification is built directly from the exception message, without
                // SessionHelper.
                notification = new Notification()
                {
                    Message = ex.Message,
                    Layout = LayoutEnum.None
                };
            }
            if (notification != null)
                return Json(notification, JsonRequestBehavior.AllowGet);
            // The client receives the adjusted paging object so it can reload the right page.
            return Json(paging, JsonRequestBehavior.AllowGet);
        }

        #endregion



    }

}
