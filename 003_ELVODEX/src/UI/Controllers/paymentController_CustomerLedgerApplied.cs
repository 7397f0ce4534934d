/*
 * Adds actions to the payment controller for applying customer-return credit and existing payments
 * to a document. Each feature has three actions: a dialog action returning a partial view, a JSON
 * loader, and a JSON saver that reads the target document number and type from fields in the
 * posted form. The dialogs show only a generic error and log the details, while the loaders return
 * the exception's own message. The savers return a RecordUpdated notification carrying the new id
 * on success.
 */
using System;
using System.Web.Mvc;

using FenneNix;

namespace ELVODEX.Controllers
{
    public partial class paymentController
    {
        /// <summary>
        /// Builds the apply-credit dialog from the parent document and its parsed type, then loads
        /// the entry identified by clId.
        /// </summary>
        public PartialViewResult customerReturnAppliedEdit(int doc, int tranType, int clId)
        {
            Notification errorMessage = null;
            CustomerReturnAppliedEditContainerModel model = null;

            try
            {
                //prepare edit model
                model = new CustomerReturnAppliedEditContainerModel(doc, EnumHelper<RecordTypeEnum>.ParseInt(tranType));
                // The title is set only once the load succeeds; a failure shows the generic error
                // view.
                model.LoadData(clId);
                model.PageTitle = Resources.MiscLabels.ApplyCredit;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            //set error messsage if necessary
            if (errorMessage != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = errorMessage });
            else
                return PartialView(model);
        }

        /// <summary>
        /// JSON loader for the same model. It returns only model.Data, and PaymentId 0 is the
        /// default.
        /// </summary>
        public JsonResult gcra(int doc, int tranType, int PaymentId = 0)
        {
            CustomerReturnAppliedEditContainerModel model = null;
            Notification errorMessage = null;

            try
            {
                //prepare edit model
                model = new CustomerReturnAppliedEditContainerModel(doc, EnumHelper<RecordTypeEnum>.ParseInt(tranType));

                model.LoadData(PaymentId);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                errorMessage.Layout = LayoutEnum.None;
            }

            //set error messsage if necessary
            if (errorMessage != null)
                return Json(errorMessage, JsonRequestBehavior.AllowGet);
            else
                return Json(model.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves an applied return credit with request validation off. The target document and its
        /// type come from the TargetDocNo and TargetTranType form fields, not from TranType as in
        /// s.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult scra(FormCollection formCollection)
        {
            Notification errorMessage = null;
            int newId = 0;
            try
            {
                int tt = Convert.ToInt32(formCollection["TargetTranType"]);
                // A missing TargetDocNo or TargetTranType converts to 0 before the model is
                // constructed and SaveData runs.
                newId = new CustomerReturnAppliedEditContainerModel(Convert.ToInt32(formCollection["TargetDocNo"]), EnumHelper<RecordTypeEnum>.ParseInt(tt)).
                    SaveData(formCollection);

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // On success the notification carries the RecordUpdated text and the id returned by
            // SaveData.
            if (errorMessage == null)
            {
                errorMessage = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                errorMessage.NewId = newId;
            }

            return Json(errorMessage, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Opens the apply-existing-payments dialog for the document, always loading with id 0.
        /// </summary>
        public PartialViewResult applyExistingPayments(int docno, int trantype)
        {
            Notification errorMessage = null;
            ApplyExistingPaymentsModel model = null;

            try
            {
                //prepare edit model
                model = new ApplyExistingPaymentsModel(docno, EnumHelper<RecordTypeEnum>.ParseInt(trantype));
                model.LoadData(0);
                model.PageTitle = Resources.MiscLabels.ApplyCredit;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            //set error messsage if necessary
            if (errorMessage != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = errorMessage });
            else
                return PartialView(model);
        }
        /// <summary>
        /// Loads the model with id 0, fetches the unapplied list, then renders that list's columns
        /// into model.HTML. The whole model, including the HTML, is serialized as the JSON result.
        /// </summary>
        public JsonResult gaep(int docno, int trantype)
        {
            ApplyExistingPaymentsModel model = null;
            Notification errorMessage = null;

            try
            {
                //prepare edit model
                model = new ApplyExistingPaymentsModel(docno, EnumHelper<RecordTypeEnum>.ParseInt(trantype));

                // GetUnappliedList and the rendering of ListModel run after LoadData.
                model.LoadData(0);

                //load unapplied list
                model.GetUnappliedList();

                //render the list to the Html of the page
                model.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model.ListModel);

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                errorMessage.Layout = LayoutEnum.None;
            }

            //set error messsage if necessary
            if (errorMessage != null)
                return Json(errorMessage, JsonRequestBehavior.AllowGet);
            else
                return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves the applied existing payments with request validation off. The document and type
        /// come from the AEPDocNo and AEPTranType form fields.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult saep(FormCollection formCollection)
        {
            Notification errorMessage = null;
            int newId = 0;
            try
            {
                int tt = Convert.ToInt32(formCollection["AEPTranType"]);
                newId = new ApplyExistingPaymentsModel(Convert.ToInt32(formCollection["AEPDocNo"]), EnumHelper<RecordTypeEnum>.ParseInt(tt)).
                    SaveData(formCollection);

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // A success notification is built only when SaveData did not throw, and it carries the
            // returned id.
            if (errorMessage == null)
            {
                errorMessage = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                errorMessage.NewId = newId;
            }

            return Json(errorMessage, JsonRequestBehavior.AllowGet);
        }
    }
}
