/*
 * Handles customer returns with the shared ship-document models and the views under Views/shipdoc.
 * Creation takes two steps: the GET Add builds a one-field form that asks for the customer, and
 * the posted Add applies that customer and loads a document into the editor. Edit either loads an
 * existing return or saves the posted form and redirects to Details. Details rejects id 0 and any
 * record whose loaded DocNo is 0. Errors are logged and shown through the notification page, a
 * partial notification view, or JSON, depending on the action.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System.Net.Sockets;

namespace ELVODEX.Controllers
{
    public class customerreturnController : Controller
    {
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { recordType = RecordTypeEnum.CustomerReturn.ToString() });
        }
     
        [HttpGet]
        public ActionResult Add()
        {
            Notification notice = null;
            ShipDocBaseEditorModel model = null;
            try
            {
                // Instead of a stored layout, a single container is built here: a caption label on
                // row 1 and the CustomerRef property, without its label, on row 2.
                model = new ShipDocBaseEditorModel(RecordTypeEnum.CustomerReturn, false);

                model.LoadQuickLinks();
                model.DisplayContainers = new List<DisplayContainer>();
                PropertiesContainer grp = new PropertiesContainer();
                grp.DisplayOrder = 1;
                grp.DisplayUnits = new List<DisplayUnit>();
                grp.DisplayUnits.Add(new DisplayLabel { Column = 1, Row = 1, Caption = Resources.UIMsgs.CreateCustomerReturn });
                grp.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "CustomerRef", ShowLabel = false });
                model.DisplayContainers.Add(grp);

                // Property units are loaded after the hand-built container is added. Data is set
                // to an empty CustomerReturn for the form.
                model.LoadPropertyUnits(LayoutTypeEnum.Editor);
                model.Data = new CustomerReturn();

            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }
            return View("~/Views/shipdoc/Add.cshtml", model);
        }

        /// <summary>
        /// Takes the customer chosen on the form that the GET Add renders. The customer is applied
        /// before LoadAll(docNo), and the result opens in the shared Edit view.
        /// </summary>
        public ActionResult Add(int docNo)
        {
            Notification notice = null;
            ShipDocBaseEditorModel model = null;
            try
            {
                model = new ShipDocBaseEditorModel(RecordTypeEnum.CustomerReturn, false);

                // int.Parse throws when CustomerRef is missing or not a number. That error comes
                // back as JSON rather than as a page.
                int customerId = int.Parse(Request.Form["CustomerRef"]);
                ShipDocService svr = new ShipDocService(SessionHelper.GetSessionInfo());
                model.ApplyCustomer(customerId);

                model.LoadAll(docNo);
                model.PageTitle = model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomerReturn) + " - " + model.Data.DocNo;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return View("~/Views/shipdoc/Edit.cshtml", model);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification notice = null;
            ShipDocBaseEditorModel model = null;

            try
            {
                model = new ShipDocBaseEditorModel(RecordTypeEnum.CustomerReturn, false);
                model.LoadAll(id);
                model.PageTitle = model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomerReturn) + " - " + model.Data.DocNo;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }
            return View("~/Views/shipdoc/Edit.cshtml", model);
        }
        
        [HttpPost]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification notice = null;
            int id = 0;
            try
            {
                // The record type is read from the form's recordTypeId and mapped through
                // GetRecordType rather than fixed to CustomerReturn, so the model saves as
                // whatever type the form names.
                int recordType = Convert.ToInt32(formCollection["recordTypeId"]);
                ShipDocBaseEditorModel model = new ShipDocBaseEditorModel(DataServiceHelper.GetRecordType(recordType), false);
                id = model.SaveData(formCollection);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
            {
                // A failed save returns the notification as a partial view. A successful save
                // redirects to this controller's Details for the id that SaveData returned.
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            }

            return RedirectToAction("Details", "customerreturn", new { id = id });
        }


        // Display Details
        [HttpGet]
        public ActionResult Details(int id)
        {
            // An id of 0 is rejected before any loading and reported through the notification
            // page.
            Notification notice = null;

            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }

            ShipDocBaseDisplayModel model = null;

            try
            {
                model = new ShipDocBaseDisplayModel(RecordTypeEnum.CustomerReturn);
        
                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomerReturn) + " - " + model.Data.DocNo;
             

                // A DocNo of 0 after loading is treated as a deleted record and reported with the
                // type's display name and the requested id.
                if (model.Data.DocNo == 0)
                    throw new Exception(string.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomerReturn), id));

                // Whether the edit action is shown is taken from the Quotes menu entry.
                Menu menu = UIHelper.GetMenu((int)AppPageEnum.Quotes);
                model.SetShowEdit(menu, false);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }
            return View("~/Views/shipdoc/Details.cshtml", model);
        }
    }
}
