/*
 * Serves item relations as child records of a primary item, following the same pattern as the
 * other item child controllers. ChildList renders the relation list, Edit and g load one relation,
 * and s saves a posted form. The parent item is the primary side of the relation, held in
 * PrimaryItemRef.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class itemrelationController : Controller
    {
        public PartialViewResult ChildList(int nameId)
        {
            INCList oListModel = null;
            RecordTypeEnum RecordTypeId = RecordTypeEnum.ItemRelation;
            Notification oNotication = null;
            try
            {
                oListModel = ListModelHelper.GetListModel(RecordTypeId);
                oListModel.ParentId = nameId;
                oListModel.LayoutType = LayoutTypeEnum.ChildList;
                // The list model gets the parent id and child-list layout before its parameters
                // and data are loaded, so both reflect the parent item.
                oListModel.LoadListParameters(false);
                oListModel.LoadListData();
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            // Failures render the shared notification partial in place of the list, with layout
            // None so it fits inside the parent page.
            if (oNotication != null) return PartialView(@"~/Views/notification/Index.cshtml", new NotificationModel { Notice = oNotication });
            return PartialView(@"~/Views/Shared/_ChildList.cshtml", oListModel);
        }

        public PartialViewResult Edit(int nameId, int id)
        {
            ItemRelationEditModel oModel = null;
            Notification oNotication = null;
            try
            {
                oModel = new ItemRelationEditModel();
                oModel.ParentId = nameId;
                oModel.LoadAll(id);
                // For a new relation (id 0), the primary item is set to the parent so the form
                // starts linked to it.
                if (id == 0) oModel.Data.PrimaryItemRef.Id = nameId;
                oModel.PageTitle = Resources.MiscLabels.ItemRelation;

            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            if (oNotication != null) return PartialView(@"~/Views/notification/Index.cshtml", new NotificationModel { Notice = oNotication });
            return PartialView(oModel);
        }

        public JsonResult g(int nameId, int id = 0)
        {
            ItemRelationEditModel oModel = null;
            Notification oNotication = null;
            try
            {
                oModel = new ItemRelationEditModel();
                oModel.ParentId = nameId;
                oModel.LoadData(id);
                // This is the same defaulting as in Edit, so the JSON for a new relation already
                // names its primary item.
                if (id == 0) oModel.Data.PrimaryItemRef.Id = nameId;
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            if (oNotication != null) return Json(oNotication, JsonRequestBehavior.AllowGet);
            return Json(oModel.Data, JsonRequestBehavior.AllowGet);
        }

        public JsonResult s(FormCollection formCollection)
        {
            Notification oNotication = null;
            int intNewId = 0;
            try
            {
                int recordTypeId = Convert.ToInt32(formCollection["recordTypeId"]);
                // The parent is read from the PrimaryItemRef.Id form field, and a missing field
                // converts to 0.
                int intItemId = Convert.ToInt32(formCollection["PrimaryItemRef.Id"]);
                ItemRelationEditModel oModel = new ItemRelationEditModel();
                oModel.ParentId = intItemId;
                intNewId = oModel.SaveData(formCollection);
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            // Success is also returned as a notification, carrying the RecordUpdated message and
            // the id from SaveData, so the client handles one response shape.
            if (oNotication == null)
            {
                oNotication = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                oNotication.NewId = intNewId;
            }
            return Json(oNotication, JsonRequestBehavior.AllowGet);
        }
    }
}
