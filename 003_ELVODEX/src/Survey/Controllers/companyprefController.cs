/*
 * Serves the company preference pages. The GET and POST Index actions build a CompanyPrefModel for
 * the section named in the route id and reject any session whose AOId is not
 * SystemConsts.AdminUserId. They then fill section-specific view data through
 * LoadSpecificPreferences. The POST action saves the posted form through the model before
 * reloading that view data, so the view shows the stored values. Any exception is logged and
 * turned into a notification saved in session, and the user is redirected to the notification
 * controller instead of seeing the view.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX.Controllers {
    public class companyprefController : Controller {
        /// <summary>
        /// The section defaults to "general", which LoadSpecificPreferences sends to its default
        /// branch, so the sales-order dropdowns are loaded. The view is rendered only when no
        /// exception occurred.
        /// </summary>
        [HttpGet]
        public ActionResult Index(string id = "general") {
            Notification notice = null;
            CompanyPrefModel model = null;
            try {
                model = new CompanyPrefModel(id);
                // The access check throws instead of returning directly, so a denial follows the
                // same log-and-redirect path as a load failure. The message is formatted with the
                // C_44 menu label resource.
                if (model.AppSession.AOId != SystemConsts.AdminUserId) {// not admin
                    throw new Exception(string.Format(ValidationErrors.UserAccess_View, UIHelper.GetResourceString("C_44", typeof(Resources.AppMenuLabels))));
                }

                LoadSpecificPreferences(model);
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null) {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            } else {
                return View(model);
            }
        }

        /// <summary>
        /// Chooses extra view data by the lower-cased section name. "ro" resolves the stored
        /// RODefBin bin id to display text, and "shipping" adds nothing. "so" and every other
        /// value, including "general", fill the two ViewBag select lists.
        /// </summary>
        private void LoadSpecificPreferences(CompanyPrefModel model) {
            string prefSection = model.Section.ToLowerInvariant();
            switch (prefSection) {
                case "ro":
                    CompanyPref pref = model.GetPref("RODefBin", "");
                    SetRoPreferenceTextValue(pref);               
                    break;     
                case "shipping":
                    break;
                case "so":
                default:
                    LoadSoPreferences(model);
                    break;
            }
        }

        /// <summary>
        /// Sets PreferenceTextValue to "BinName (LocationName)" when PreferenceValue is a positive
        /// integer; for example, a value "12" whose bin is A1 in location Main yields "A1 (Main)".
        /// A bin that is null, has Id 0 or has no LocationRef leaves the text as it was.
        /// </summary>
        private void SetRoPreferenceTextValue (CompanyPref pref) {
            int binId = 0;
            // TryParse leaves binId at 0 when the value is null or not numeric, so the bin lookup
            // below is skipped.
            int.TryParse(pref.PreferenceValue, out binId);
            if (binId > 0) {
                Bin bin = new BinService(SessionHelper.GetSessionInfo()).Load(binId);
                if (bin != null && bin.Id != 0 && bin.LocationRef != null ) {
                    pref.PreferenceTextValue = bin.Name + " (" + bin.LocationRef.Name + ")";
                }
            }
        }

        /// <summary>
        /// Builds the two dropdowns for the sales-order section. Each list is sorted by name, uses
        /// record ids as values, and preselects the currently stored preference.
        /// </summary>
        private void LoadSoPreferences(CompanyPrefModel model) {

            // ToList materialises the sorted records before they are projected into SelectListItem
            // entries.
            var locations = new LocationService(SessionHelper.GetSessionInfo()).List()
                           .OrderBy(record => record.Name)
                           .ToList()
                           .Select(record => new SelectListItem {
                               Text  = record.Name,
                               Value = record.Id.ToString()
                           });
            CompanyPref shipFromLocation = model.GetPref("DefaultShipFrom", "HQ");
            // SelectList matches the selected value against the Value strings, so a preference is
            // preselected only when it equals a location id written as text.
            ViewBag.DefaultShipFrom = new SelectList(locations, "Value", "Text", shipFromLocation.PreferenceValue);

            var customMessages = new CustomMessageService(SessionHelper.GetSessionInfo()).List()
                           .OrderBy(r => r.Name)
                           .ToList()
                           .Select(r => new SelectListItem {
                               Text = r.Name,
                               Value = r.Id.ToString()
                           });
            CompanyPref holdMessage = model.GetPref("DefaultHoldMessage", "");
            ViewBag.DefaultHoldMessage = new SelectList(customMessages, "Value", "Text", holdMessage.PreferenceValue);
        }

        /// <summary>
        /// Saves the posted form and then re-renders the same view with the RecordUpdated message;
        /// it does not redirect.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(string id, FormCollection form) {
            Notification notice = null;
            CompanyPrefModel model = null;
            try {
                model = new CompanyPrefModel(id);
                if (model.AppSession.AOId != SystemConsts.AdminUserId) {// not admin
                    throw new Exception(string.Format(ValidationErrors.UserAccess_Edit, UIHelper.GetResourceString("C_44", typeof(Resources.AppMenuLabels))));
                }

                // SavePrefs must run before LoadSpecificPreferences, so that the dropdown
                // selections and the bin text are built from the values just saved.
                model.SavePrefs(form);
                LoadSpecificPreferences(model);
                ViewBag.Message = Resources.UIMsgs.RecordUpdated;

            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null) {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            return View(model);
        }

        /// <summary>
        /// The browser caches this response for 60 seconds whatever the parameters, so the admin
        /// check below runs only when no cached copy is used.
        /// </summary>
        [OutputCache(Duration = 60, VaryByParam = "none", Location = System.Web.UI.OutputCacheLocation.Client)]
        public ActionResult Sidelist() {
            // No model is built here, so the session is read directly. The resulting access-denied
            // notification is the same one Index produces.
            if (SessionHelper.GetSessionInfo().AOId != SystemConsts.AdminUserId) {
                Notification notice = SessionHelper.GetNotification(new Exception(string.Format(ValidationErrors.UserAccess_View, UIHelper.GetResourceString("C_44", typeof(Resources.AppMenuLabels)))), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            } else {
                return PartialView();
            }
        }
    }
}
