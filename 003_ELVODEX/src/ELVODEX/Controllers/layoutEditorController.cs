/*
 * Serves an admin page for editing record layouts: Index and Edit render full views, and the
 * remaining actions are JSON endpoints the editor page calls as the user works. Nearly every JSON
 * action builds a fresh LayoutEditorModel, rebuilds the editor from the posted form with
 * GetModelFromForm, applies one change, and sends the editor back serialized, so the client must
 * post the full editor state with each call. Any exception becomes a Notification: page actions
 * save it in session and redirect to the notification controller, and JSON actions return it in
 * place of the normal payload. saveEditLayout and revertDefault are the only actions that persist
 * or delete, and for six record types they also handle appended properties and evict cached
 * layouts.
 */
using FenneNix;
using static FenneNix.Loggers;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace ELVODEX.Controllers
{
    public partial class layoutEditorController : RenderToStringController
    {
        /// <summary>
        /// Shows the layout editor landing page. A non-admin session is rejected by throwing inside
        /// the try, so it takes the same redirect path as any other failure.
        /// </summary>
        public ActionResult Index()
        {
            // Declared outside the try so both the catch block and the final branch can read them.
            AppPageModel model = null;
            Notification notification = null;

            try
            {
                model = new AppPageModel();
                model.MenuId = MenuConst.LAYOUTEDITOR;

                if (model.AppSession.RoleId != SystemConsts.AdminRoleId)
                {
                    // The message is the UserAccess_View resource filled with the display value of
                    // RecordTypeEnum.NoRecordType.
                    throw new Exception(String.Format(FenneNix.Resources.ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.NoRecordType)));
                }
            }
            catch (Exception ex)
            {
                // The notification is built with the Public layout, and then its Layout is
                // overwritten with None, so the page it leads to ends up with None.
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            // The notification is non-null only when the catch ran. That decides between the
            // redirect and the normal view.
            if (notification != null)
            {
                // SaveNotificationInSession stores the notification and returns the id, which is
                // passed as a route value to the notification controller's Index.
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            }
            return View(model);
        }

        /// <summary>
        /// Opens the editor for one record type and layout type, both posted as ints and converted
        /// with ParseInt. The order matters: PrepareForEdit fills the model first,
        /// CheckIfTabMustBeRequired then receives model.Editor as PrepareForEdit left it, and
        /// SetPropertiesInUse marks every unit already placed.
        /// </summary>
        public ActionResult Edit(int recordType, int layoutType)
        {
            LayoutEditorModel model = null;
            Notification notification = null;

            try
            {
                model = new LayoutEditorModel();
                model.MenuId = MenuConst.LAYOUTEDITOR_EDIT;

                if (model.AppSession.RoleId != SystemConsts.AdminRoleId)
                {
                    throw new Exception(String.Format(FenneNix.Resources.ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.NoRecordType)));
                }

                model.PrepareForEdit(EnumHelper<RecordTypeEnum>.ParseInt(recordType), EnumHelper<LayoutTypeEnum>.ParseInt(layoutType));
                model.CheckIfTabMustBeRequired(model.Editor);

                // Runs after PrepareForEdit because it walks model.DisplayContainers.
                SetPropertiesInUse(model);
            }
            catch (Exception ex)
            {
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            }
            return View(model);
        }

        /// <summary>
        /// Returns a list layout as JSON. id is the record type, lt the layout type, and pt a
        /// second record type that defaults to 0 and is converted by the same ParseInt as id. This
        /// action has no role check.
        /// </summary>
        public JsonResult getListLayout(int id, int lt, int pt = 0)
        {
            LayoutEditorModel model = null;
            Notification notification = null;

            try
            {
                model = new LayoutEditorModel();
                RecordTypeEnum rt = EnumHelper<RecordTypeEnum>.ParseInt(id);
                LayoutTypeEnum lType = EnumHelper<LayoutTypeEnum>.ParseInt(lt);
                // GetListLayout's result is stored in NCListModel before PrepareListLayout runs
                // for the same record and layout type.
                model.NCListModel = model.GetListLayout(rt, lType, EnumHelper<RecordTypeEnum>.ParseInt(pt));
                model.PrepareListLayout(rt, lType);
            }
            catch (Exception exc)
            {
                // Unlike the page actions, the JSON actions log the exception before building the
                // notification.
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                // On failure the client receives a Notification object instead of the model, so
                // the caller has to tell the two apart by their shape.
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(model, JsonRequestBehavior.AllowGet);
        }
       
        /// <summary>
        /// Renders the HTML for a new display unit and chooses the partial from the posted "type".
        /// Data builds a single-property unit, Label builds a fresh label with fixed defaults, and
        /// every other type builds a composite unit. The markup goes back as a JSON string.
        /// </summary>
        public JsonResult getDisplayUnitEl(FormCollection form)
        {

            LayoutEditorModel model = null;
            Notification notification = null;
            string result = null;
            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                string propertyName = form["propertyName"];
                // Convert.ToInt32 turns a missing field (null) into 0 and throws FormatException
                // on non-numeric text. That exception falls into the catch and comes back as a
                // notification.
                DisplayUnitTypeEnum type = EnumHelper<DisplayUnitTypeEnum>.ParseInt(Convert.ToInt32(form["type"]));

                if (type == DisplayUnitTypeEnum.Data)
                {
                    SinglePropertyLayoutEditorUnit unit = model.Editor.BuildSinglePropertyLayoutEditorUnit(propertyName, model.Editor.LayoutType, true);

                    // A data unit whose Display is not a DisplayProperty is rendered with the
                    // notes-widget partial instead.
                    if (unit.Display is DisplayProperty)
                    {
                        result = RenderPartialViewToString("_DisplayProperty", unit);
                    }
                    else
                    {
                        result = RenderPartialViewToString("_DisplayNotesWidget", unit);
                    }
                }
                else if (type == DisplayUnitTypeEnum.Label)
                {
                    // A label is not built from the editor. It always starts with the caption "New
                    // Label", size 20 and the label tag.
                    DisplayLabel label = new DisplayLabel() { Caption = "New Label", Size = 20, Type = DisplayUnitTypeEnum.Label, LabelTag = TagEnum.label };
                    result = RenderPartialViewToString("_DisplayLabel", label);
                }
                else
                {
                    // This branch handles every DisplayUnitTypeEnum value other than Data and
                    // Label.
                    CompositePropertyLayoutEditorUnit unit = model.Editor.BuildCompositePropertyLayoutEditorUnit(propertyName, true);
                    result = RenderPartialViewToString("_DisplayComposite", unit);
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                // The JSON actions pass LayoutEnum.None straight to GetNotification and do not
                // override Layout afterwards.
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds a properties container from the posted form and renders it with the
        /// _PropertiesContainer partial. The response is an object with Html (the markup) and Key
        /// (the container's key).
        /// </summary>
        public JsonResult getDisplayContainerEle(FormCollection form)
        {

            DisplayContainer displayContainer = null;
            Notification notification = null;
            string result = null;
            try
            {
                LayoutEditorModel model = new LayoutEditorModel();
                displayContainer = model.GetDisplayContainer(form);
                result = RenderPartialViewToString("_PropertiesContainer", displayContainer);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new { Html = result, Key = displayContainer.Key }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds a unit to the container identified by "key". For FullList layouts, a null return
        /// from AddDisplayUnit is turned into a DisplayUnitInsertValidation notification. For any
        /// other layout type a null return is ignored and the editor is returned unchanged.
        /// </summary>
        public JsonResult addDisplayUnit(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;

            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                string propertyName = form["propertyName"];
                DisplayUnitTypeEnum type = EnumHelper<DisplayUnitTypeEnum>.ParseInt(Convert.ToInt32(form["type"]));
                // The value posted as "col" is what AddDisplayUnit receives as its row argument.
                // editContainer and addDisplayContainer read "col" the same way.
                int row = Convert.ToInt32(form["col"]);
                string key = form["key"];

                DisplayUnit unit = model.Editor.AddDisplayUnit(key, row, propertyName, type);

                if (model.Editor.LayoutType == LayoutTypeEnum.FullList)
                {
                    if (unit == null)
                    {
                        notification = new Notification();
                        notification.Message =
                            FenneNix.Resources.ValidationErrors.DisplayUnitInsertValidation;

                        // Returns from inside the try. Nothing after this point runs, and the
                        // response has the same shape as the catch-path notification.
                        return Json(notification, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            // ToJSONAuto already produces a JSON string, and Json encodes that string again, so
            // the client receives a JSON string whose content must be parsed a second time.
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds a container after the one identified by "key" and flags it with NoDefaultContainer.
        /// The response has two string fields: editor holds the whole editor and container holds
        /// the new container, each serialized by ToJSONAuto.
        /// </summary>
        public JsonResult addDisplayContainer(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            // Declared dynamic, so the member access on it and the generic
            // ToJSONAuto<PropertiesContainer> call are bound at runtime. The object must convert
            // to PropertiesContainer at that point.
            dynamic container = null;
            try
            {
                int row = Convert.ToInt32(form["col"]);
                string key = form["key"];
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                container = model.Editor.AddDisplayContainer(key, row);
                container.NoDefaultContainer = true;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            string json1 = JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor);
            string json2 = JsonHelper.ToJSONAuto<PropertiesContainer>(container);

            return Json(new { editor = json1, container = json2 }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Calls the same AddDisplayContainer with row 0 and discards what it returns. Unlike
        /// addDisplayContainer, it sets no NoDefaultContainer flag and returns only the editor.
        /// </summary>
        public JsonResult addTabsContainer(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;

            try
            {
                string key = form["key"];
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                model.Editor.AddDisplayContainer(key, 0);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds a tab from the posted "isvisible", "customcaption" and "key" fields and flags it
        /// with IsNotADefaultTab. The response has editor and tabs fields, each a serialized
        /// string.
        /// </summary>
        public JsonResult addTabs(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            PropTabContainer pt = null;
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case and turns null
                // into false. Any other text throws and ends up as a notification.
                string isVisible = form["isvisible"];
                string customCaption = form["customcaption"];
                string key = form["key"];
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                // AddTab takes (visible, caption, key), while EditTab takes (key, caption,
                // visible). Keep the argument order matched to each method.
                pt = model.Editor.AddTab(Convert.ToBoolean(isVisible), customCaption, key);
                pt.IsNotADefaultTab = true;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new { editor = JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), tabs = JsonHelper.ToJSONAuto<PropTabContainer>(pt) }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes the tab identified by "key". The editor comes back wrapped in an object with an
        /// editor field, not as a bare string as in addDisplayUnit.
        /// </summary>
        public JsonResult deleteTab(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            try
            {
                string key = form["key"];
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                model.Editor.DeleteTab(key);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {

                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(new { editor = JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor) }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Changes a tab's caption and visibility and returns both the editor and the edited tab.
        /// </summary>
        public JsonResult editTab(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            PropTabContainer pt = null;
            try
            {
                string isVisible = form["isvisible"];
                string key = form["key"];
                string caption = form["caption"];
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                pt = model.Editor.EditTab(key, caption, Convert.ToBoolean(isVisible));
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            // The type arguments are inferred from the static types of model.Editor and pt, so
            // this serializes the same way as the explicit ToJSONAuto<LayoutEditor> calls.
            return Json(new { editor = JsonHelper.ToJSONAuto(model.Editor), tabs = JsonHelper.ToJSONAuto(pt) }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes the container identified by "key" and returns the editor wrapped in an object
        /// with an editor field.
        /// </summary>
        public JsonResult deleteContainer(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            try
            {
                string key = form["key"];
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                model.Editor.DeleteContainer(key);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new { editor = JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor) }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passes the key and the posted "col" value, as the row argument, to EditContainer.
        /// </summary>
        public JsonResult editContainer(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            try
            {
                string key = form["key"];
                int row = Convert.ToInt32(form["col"]);
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                model.Editor.EditContainer(key, row);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new { editor = JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor) }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Persists the edited layout. After the admin check and the rebuild from the form, the six
        /// record types listed below also save their appended properties and evict cached layouts.
        /// SaveData then receives the raw form, not the rebuilt editor, and its int result is
        /// returned.
        /// </summary>
        public JsonResult saveEditLayout(FormCollection form)
        {
            LayoutEditorModel model = null;
            // The catch below does not log, so a failure here shows up only as the returned
            // notification.
            Notification notificaton = null;
            int result = 0;

            try
            {
                model = new LayoutEditorModel();

                if (model.AppSession.RoleId != SystemConsts.AdminRoleId)
                {
                    throw new Exception(String.Format(FenneNix.Resources.ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.NoRecordType)));
                }

                model.Editor = model.GetModelFromForm(form);

                RecordTypeEnum r = model.Editor.RecordType;
                // This is the same list of six record types that revertDefault checks. If one
                // changes, the other must change with it.
                if (r == RecordTypeEnum.VehicleDriver || r == RecordTypeEnum.Scheduled || r == RecordTypeEnum.Driver || r == RecordTypeEnum.Vehicle || r == RecordTypeEnum.Untracked || r == RecordTypeEnum.VehicleUntracked)
                {
                    // Runs before SaveData. If it throws, SaveData is skipped and the notification
                    // is returned.
                    new LayoutHelper(SessionHelper.GetSessionInfo()).SaveAppendedProps(model.Editor.PropertyUnits, r);

                    // clear all cached layouts for this particular record type
                    SessionInfo si = SessionHelper.GetSessionInfo();
                    // key1 uses the editor's own layout type, while key2 and key3 use Details and
                    // FullList. When the editor's LayoutType is one of those two, key1 is built
                    // from the same arguments as key2 or key3.
                    string key1 = CacheManager.ConstructKey(si.TenantId, r, model.Editor.LayoutType);
                    string key2 = CacheManager.ConstructKey(si.TenantId, r, LayoutTypeEnum.Details);
                    string key3 = CacheManager.ConstructKey(si.TenantId, r, LayoutTypeEnum.FullList);
                    CacheManager.RemoveCache(key1);
                    CacheManager.RemoveCache(key2);
                    CacheManager.RemoveCache(key3);
                }
                // By this point the cache entries have already been removed, before the save runs.
                result = model.SaveData(form);
            }
            catch (Exception exc)
            {
                notificaton = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notificaton != null)
            {
                return Json(notificaton, JsonRequestBehavior.AllowGet);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes a unit located by the container "key" and the posted "row" and "col". The fourth
        /// argument is always null here.
        /// </summary>
        public JsonResult removeDisplayUnit(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                int row = Convert.ToInt32(form["row"]);
                int col = Convert.ToInt32(form["col"]);
                string key = form["key"];
                model.Editor.RemoveDisplayUnit(key, row, col, null);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Restores the default layout. After the admin check, the six listed record types revert
        /// their appended properties and evict the same three cache keys as saveEditLayout. The
        /// stored layout is then deleted, and the action redirects back to Edit.
        /// </summary>
        public ActionResult revertDefault(int recordType, int layoutType)
        {
            Notification notification = null;
            try
            {
                // A model is created here only to read AppSession.RoleId, and is then dropped.
                if (new LayoutEditorModel().AppSession.RoleId != SystemConsts.AdminRoleId)
                {
                    throw new Exception(String.Format(FenneNix.Resources.ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.NoRecordType)));
                }

                if (EnumHelper<RecordTypeEnum>.ParseInt(recordType) == RecordTypeEnum.VehicleDriver || EnumHelper<RecordTypeEnum>.ParseInt(recordType) == RecordTypeEnum.Scheduled 
                     || EnumHelper<RecordTypeEnum>.ParseInt(recordType) == RecordTypeEnum.Driver || EnumHelper<RecordTypeEnum>.ParseInt(recordType) == RecordTypeEnum.Vehicle
                     || EnumHelper<RecordTypeEnum>.ParseInt(recordType) == RecordTypeEnum.Untracked || EnumHelper<RecordTypeEnum>.ParseInt(recordType) == RecordTypeEnum.VehicleUntracked)
                {
                    var lh = new LayoutHelper(SessionHelper.GetSessionInfo());
                    RecordTypeEnum rt = EnumHelper<RecordTypeEnum>.ParseInt(recordType);
                    LayoutTypeEnum lt = EnumHelper<LayoutTypeEnum>.ParseInt(layoutType);
                    // The action receives only the two ints, so the property units come from
                    // SessionHelper for that record and layout type, not from a posted editor.
                    var units = SessionHelper.GetPropertyUnits(rt, lt);
                    lh.RevertToDefaultAppendedProps(units, rt);

                    // clear all cached layouts for this particular record type
                    SessionInfo si = SessionHelper.GetSessionInfo();
                    string key1 = CacheManager.ConstructKey(si.TenantId, rt, lt);
                    string key2 = CacheManager.ConstructKey(si.TenantId, rt, LayoutTypeEnum.Details);
                    string key3 = CacheManager.ConstructKey(si.TenantId, rt, LayoutTypeEnum.FullList);
                    CacheManager.RemoveCache(key1);
                    CacheManager.RemoveCache(key2);
                    CacheManager.RemoveCache(key3);
                }

                
                LayoutEditorModel model = new LayoutEditorModel();
                 // DeleteLayout works on the record and layout type pair, but the custom-caption
                 // deletion after it covers the whole record type, whatever the layout type.
                 model.DeleteLayout(EnumHelper<RecordTypeEnum>.ParseInt(recordType), EnumHelper<LayoutTypeEnum>.ParseInt(layoutType));
                 // delete all custom captions
                 new CustomCaptionService(SessionHelper.GetSessionInfo()).DeleteAll(DataServiceHelper.GetRecordType(recordType));
               
            }
            catch (Exception exc)
            {
                notification = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            }
            // On success, Edit reloads the same record and layout type and shows whatever
            // PrepareForEdit builds once the stored layout is gone.
            return RedirectToAction("Edit", new { recordType = recordType, layoutType = layoutType });
        }

        /// <summary>
        /// Moves a unit inside the container "key". MoveDisplayUnit takes col before row, the
        /// reverse of RemoveDisplayUnit, and it receives new_index plus one: a posted new_index of
        /// 0 reaches it as 1.
        /// </summary>
        public JsonResult moveDisplayUnit(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                int row = Convert.ToInt32(form["row"]);
                int col = Convert.ToInt32(form["col"]);
                int new_index = Convert.ToInt32(form["new_index"]);
                string key = form["key"];
                model.Editor.MoveDisplayUnit(key, col, row, new_index + 1);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reorders the tabs under "key" using the "order" field, which is deserialized as JSON
        /// into a list of tabsOrder.
        /// </summary>
        public JsonResult reorderTab(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                string key = form["key"];
                List<tabsOrder> obj = JsonHelper.ToObject<List<tabsOrder>>(form["order"]);
                //reorder tabs
                model.Editor.ReorderTabs(obj, key);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reorders the appended properties under "parentProp" using a JSON list of names. Unlike
        /// appendProps, nothing the helper returns is assigned back to PropertyUnits.
        /// </summary>
        public JsonResult reorderAppendProps(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            // The helper is constructed before the try, so an exception here is not turned into a
            // notification.
            LayoutHelper helper = new LayoutHelper(SessionHelper.GetSessionInfo());
            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                string parentProp = form["parentProp"];
                List<string> obj = JsonHelper.ToObject<List<string>>(form["order"]);

                helper.ReorderAppendProps(obj, parentProp, model.Editor.PropertyUnits, model.Editor.RecordType);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Appends a property under a parent. This action reads the parent from "parentpropName",
        /// while reorderAppendProps and updateappendProps read it from "parentProp". PropertyUnits
        /// is replaced with the helper's result.
        /// </summary>
        public JsonResult appendProps(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            LayoutHelper helper = new LayoutHelper(SessionHelper.GetSessionInfo());
            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                string propertyName = form["propertyName"];
                string parentProp = form["parentpropName"];

                model.Editor.PropertyUnits = helper.AppendProps(propertyName, parentProp, model.Editor.PropertyUnits, model.Editor.RecordType);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Updates one appended property. When "isforShowLabel" is "true" in any letter case,
        /// "propToUpdate" is parsed as a bool and forchangingLabel is set; otherwise it is parsed
        /// as an int. For example, isforShowLabel "True" with propToUpdate "False" passes false
        /// with the flag set, and "false" with "3" passes 3.
        /// </summary>
        public JsonResult updateappendProps(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            LayoutHelper helper = new LayoutHelper(SessionHelper.GetSessionInfo());
            // dynamic lets both the bool and the int values go through the single
            // UpdateAppendProps call, with the method bound at runtime.
            dynamic propToUpdate = null;
            bool forchangingLabel = false;
            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                // Calling ToLower on a missing field throws, so "isforShowLabel" must always be
                // posted. Without it the action returns a notification.
                if (form["isforShowLabel"].ToLower() == "true")
                {
                    propToUpdate = Convert.ToBoolean(form["propToUpdate"].ToLower());
                    forchangingLabel = true;

                }
                else
                {
                    propToUpdate = Convert.ToInt32(form["propToUpdate"]);
                }

                string propertyName = form["propertyName"];
                string parentProp = form["parentProp"];
                // This is the only helper call in these actions that does not receive the record
                // type.
                model.Editor.PropertyUnits = helper.UpdateAppendProps(propertyName, parentProp, model.Editor.PropertyUnits, propToUpdate, forchangingLabel);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes an appended property. Like appendProps, it reads the parent from
        /// "parentpropName" and replaces PropertyUnits with the helper's result.
        /// </summary>
        public JsonResult removeAppendedProps(FormCollection form)
        {
            LayoutEditorModel model = null;
            Notification notification = null;
            LayoutHelper helper = new LayoutHelper(SessionHelper.GetSessionInfo());
            try
            {
                model = new LayoutEditorModel();
                model.Editor = model.GetModelFromForm(form);
                string propertyName = form["propertyName"];
                string parentProp = form["parentpropName"];

                model.Editor.PropertyUnits = helper.RemoveAppendProps(propertyName, parentProp, model.Editor.PropertyUnits, model.Editor.RecordType);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notification = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto<LayoutEditor>(model.Editor), JsonRequestBehavior.AllowGet);
        }

        #region Helper Methods

        /// <summary>
        /// Marks every unit already placed in the layout as used. It handles two kinds of top-level
        /// container: a PropertiesContainer marks its own units, and a TabsContainer marks the
        /// units of every PropertiesContainer inside each tab that is a PropTabContainer. Other
        /// container kinds and other tab kinds are skipped, and no deeper nesting is walked.
        /// </summary>
        private void SetPropertiesInUse(LayoutEditorModel model)
        {
            foreach (var c in model.DisplayContainers)
            {
                // TabsContainer is tested first, so a container that matches both types is handled
                // by the tabs branch.
                if (c is TabsContainer)
                {
                    foreach (var t in ((TabsContainer)c).Tabs)
                    {
                        if (t is PropTabContainer)
                        {
                            ((PropTabContainer)t).PropertiesContainers.ForEach(pc => pc.DisplayUnits.ForEach(du => du.IsUsed = true));
                        }
                    }
                }
                else if (c is PropertiesContainer)
                {
                    ((PropertiesContainer)c).DisplayUnits.ForEach(du => du.IsUsed = true);
                }
            }
        }

        #endregion
    }
}
