/*
 * Serves shipping-rate estimates and package details to the client, mostly as JSON and in one case
 * as a partial view. Every action uses the same pattern. The work runs inside a try block. Any
 * exception is logged and turned into a Notification, and that notification is returned in place
 * of the normal result. GetRates reads the carrier account, document number and transaction type
 * from the posted form. It rebuilds the sales document from session state and asks SessionHelper
 * for rate details. GetShippingRateDetail later picks one detail by identifier from the same
 * helper, called with only a carrier name.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Services;
using System;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class shippingratesController : RenderToStringController
    {

        #region Actions

        public PartialViewResult GetRatesChildList(int id)
        {
            // Both stay null until the try block assigns them, so exactly one of them decides
            // which view is returned below.
            NCListModel<ShippingRatesEstimatorDetail> listModel = null;
            Notification notice = null;
            try
            {
                listModel = new NCListModel<ShippingRatesEstimatorDetail>(RecordTypeEnum.ShippingRatesEstimatorDetail);
                // The list is set up with ParentId 0, and the id argument plays no part in
                // building it.
                listModel.ParentId = 0;
                ListModelHelper.InitializeShippingRatesList(listModel);
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml",
                    new NotificationModel() { Notice = notice });
            }
            else
            {
                return PartialView("~/Views/Shared/_cardList.cshtml", listModel);
            }
        }

        public JsonResult GetRates(FormCollection formCollection)
        {
            Notification notice = null;
            NCListModel<ShippingRatesEstimatorDetail> listModel = null;
            int carrierAccountId, id;
            RecordTypeEnum TranType;
            ShippingRateEstimator model;
            ShippingCarrierAccountService carrierAccountService;
            try
            {
                // Convert.ToInt32 returns 0 for a missing (null) form value. A non-numeric value
                // throws FormatException, which the catch below turns into a notification.
                carrierAccountId = Convert.ToInt32(formCollection["shippingCarrierAccount"]);
                // The key is removed once read, so the form parser below does not see it. The
                // model's shippingCarrierAccount is set from the loaded record instead.
                formCollection.Remove("shippingCarrierAccount");
                id = Convert.ToInt32(formCollection["DocNo"]);
                TranType = (RecordTypeEnum)Convert.ToInt32(formCollection["TranType"]);
                // The sales document is looked up in session state by both document number and
                // transaction type. The same number with a different TranType selects a different
                // document.
                SalesDoc salesDoc = SessionHelper.GetDocFromSessionState(id, TranType);
                salesDoc.AppSession = SessionHelper.GetSessionInfo();
                model = new ShippingRateEstimator(salesDoc);
                FormParsingHelper.ParseFormsCollection(model, formCollection, new System.Collections.Generic.List<CustomFieldDefinition>(), null);
                carrierAccountService = new ShippingCarrierAccountService(salesDoc.AppSession);
                model.shippingCarrierAccount = carrierAccountService.Load(carrierAccountId);
                // The return value is ignored here. The list below is taken from model.Details
                // once this call has run.
                SessionHelper.GetShippingRateDetails(model, model.shippingCarrierAccount.Name);
                listModel = new NCListModel<ShippingRatesEstimatorDetail>(RecordTypeEnum.ShippingRatesEstimatorDetail);
                ListModelHelper.InitializeShippingRatesList(listModel);
                listModel.List = model.Details;
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            // On failure the JSON body is a Notification object. On success it is a string of
            // rendered HTML, so the client must tell the two shapes apart.
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            // Only the rows partial is rendered, not the whole card list, so the client can swap
            // the data into an existing list.
            var data = RenderPartialViewToString("~/Views/Shared/_cardListData.cshtml",
                listModel);
            return Json(data, JsonRequestBehavior.AllowGet);

        }

        public JsonResult GetPackageDetails(int id)
        {
            Notification notice = null;
            PackageType model = null;
            try
            {
                var service = new PackageTypeService(SessionHelper.GetSessionInfo());
                model = service.Load(id);
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetShippingRateDetail(string identifier, string carrierName)
        {
            Notification notice = null;
            ShippingRatesEstimatorDetail model = null;
            try
            {
                // No estimator model is passed, only the carrier name, and the result is searched
                // for the requested detail.
                var details = SessionHelper.GetShippingRateDetails(null, carrierName);
                // string.Equals is an exact, case-sensitive match. When no identifier matches,
                // model stays null and the JSON body is null.
                model = details.FirstOrDefault(i => i.Identifier.Equals(identifier));
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        #endregion Actions.
    }
}
