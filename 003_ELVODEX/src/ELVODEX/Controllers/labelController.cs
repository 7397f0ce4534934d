/*
 * Backs a label template designer with JSON endpoints. They save a template with its label size,
 * load a template with the fields a label can show, and read saved label sizes. Others list
 * line-item record types and their detail options, produce sample preview data and list PrintNode
 * printers. Each action works inside a try block; on an exception it logs it, builds a
 * Notification with no layout and returns that instead of the normal payload, so callers must
 * check the response shape. Record types arrive as ints and are mapped with
 * DataServiceHelper.GetRecordType. getOnlyCountableProps and getLabelTemplate share
 * GetOnlyPropsCountables to keep only fields that are numeric on the record class.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class labelController : AsyncController
    {
        //
        // GET: /label/
        public ActionResult Index()
        {
            return View();
        }


        /// <summary>
        /// Reads the form fields "Id", "labeltemplate" (template JSON), "ModifiedDate", "modelEdit"
        /// and "savedlabelsize". The template is saved before the label size, so if the size save
        /// throws, the template stays saved and the caller still receives a notification.
        /// </summary>
        public JsonResult saveLabelConfig(FormCollection form) {
            Notification notification = null;
            string modifiedDate = GlobalizeHelper.GetInternationFormat(DateTime.Now);
            int Id = 0;
            try
            {
                LabelContainerPreviewModel labelPreview = new LabelContainerPreviewModel(RecordTypeEnum.LabelContainer);

                    var id = Convert.ToInt32(form["Id"]);

                    var newLabelTemplate = JsonHelper.ToObjectAuto<LabelTemplate>(form["labeltemplate"]);
                    var ltSvc = new LabelTemplateService(SessionHelper.GetSessionInfo());

                    string sd = form["ModifiedDate"];
                    // The separate ModifiedDate field replaces whatever date the template JSON
                    // carried. Convert.ToDateTime parses it in the current culture and turns a
                    // missing field into DateTime.MinValue.
                    newLabelTemplate.RecordInfo.ModifiedDate = Convert.ToDateTime(sd);

                    // The raw "modelEdit" string is stored as the template's form container JSON
                    // without being parsed here.
                    newLabelTemplate.FormContainerJson = form["modelEdit"];
                    // The separate Id field wins over any id inside the template JSON.
                    newLabelTemplate.Id = id;
                    // Save's return value replaces the local template, so the response reports the
                    // stored date and id.
                    newLabelTemplate = ltSvc.Save(newLabelTemplate);


                    var labelcontainer = JsonHelper.ToObjectAuto<SavedLabelSize>(form["savedlabelsize"]);
                    labelPreview.SaveNewTemplateLabelSize(labelcontainer);
                    // Reading .Value throws if the saved template has no modified date. That
                    // exception is caught below like any other failure.
                    modifiedDate = GlobalizeHelper.GetInternationFormat(newLabelTemplate.RecordInfo.ModifiedDate.Value);
                    Id = newLabelTemplate.Id;
                }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            // The success payload carries the stored modified date in international format and the
            // template id.
            return Json(new { ModifiedDate = modifiedDate, Id = Id }, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Loads one saved label size through a preview model limited to custom labels (onlyCustom:
        /// true). It returns the size serialized as a JSON string inside a "container" property.
        /// </summary>
        public JsonResult getTemplateConfigUrl(int id) {
            Notification notification = null;
            SavedLabelSize val = null;
            try
            {
                LabelContainerPreviewModel labelPreview = new LabelContainerPreviewModel(RecordTypeEnum.LabelContainer, onlyCustom: true);
                val = labelPreview.GetLabelById(id);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new { container = JsonHelper.ToJSONAuto(val) }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// MVC binds the label from the request. The response carries only the saved size's id and
        /// name.
        /// </summary>
        public JsonResult addTemplate(SavedLabelSize label) {
            Notification notification = null;
            SavedLabelSize val = null;
            try
            {
                LabelContainerPreviewModel labelPreview = new LabelContainerPreviewModel(RecordTypeEnum.LabelContainer, onlyCustom: true);
                val = labelPreview.SaveNewTemplateLabelSize(label);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(
                new
                {
                    id = val.Id,
                    name = val.Name
                }, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Maps rType to a record type and asks the preview model for that type's line-item record
        /// type. The display name is found by mapping the returned int back through GetRecordType.
        /// </summary>
        public JsonResult GetLineItem(int rType) {
            Notification notification = null;
            int documentId = 0;
            try
            {
                RecordTypeEnum detailType = DataServiceHelper.GetRecordType(rType);
                LabelContainerPreviewModel labelPreview = new LabelContainerPreviewModel(detailType); ;
                documentId = labelPreview.GetLineItemRecordType(detailType);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new
            {
                id = documentId,
                name = EnumHelper<RecordTypeEnum>.GetDisplayValue(DataServiceHelper.GetRecordType(documentId))
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the preview model's int-to-text map of detail options, serialized by
        /// JsonHelper.DictionaryToJson.
        /// </summary>
        public JsonResult GetLineItemDetails (int rType){
            Notification notification = null;
            Dictionary<int,string> collection = null;
                try
                {
                    RecordTypeEnum detailType = DataServiceHelper.GetRecordType(rType);
                    LabelContainerPreviewModel labelPreview = new LabelContainerPreviewModel(detailType); ;
                    collection = labelPreview.GetLineItemDetailRecordType(detailType);
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                    notification.Layout = LayoutEnum.None;
                }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(
               JsonHelper.DictionaryToJson<Dictionary<int, string>>(collection), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// rType is mapped twice, once to build the model and once for the call. detailType is
        /// passed on as its decimal text, for example 3 becomes "3".
        /// </summary>
        public JsonResult GetPhonyData(int rType, int detailType, string propertyname)
        {
            Notification notification = null;
            string Json_Data = string.Empty;
            try
            {
                LabelContainerPreviewModel labelPreview = new LabelContainerPreviewModel(DataServiceHelper.GetRecordType(rType));
                Json_Data = labelPreview.GetPhonyData(DataServiceHelper.GetRecordType(rType), propertyname, detailType.ToString());
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(Json_Data, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetDisplayUnitForLineItemDetail(int detailType, int recordType)
        {
            Notification notification = null;
            IEnumerable<SelectListItem> options = new List<SelectListItem>();

            try
            {
                LabelContainerPreviewModel labelPreview = new LabelContainerPreviewModel();
                //Property unit options for drop down
                List<DisplayProperty> unitOptions = GenericModelHelper.GetPropertyUnitsListToDetailsLineItemOtions(DataServiceHelper.GetDisplayDetailsLineItemsEnum(detailType), DataServiceHelper.GetRecordType(recordType));
                // Each unit becomes a drop-down option with PropertyName as value and Caption as
                // text. ListsHelper.Add's result is reassigned to options on every pass.
                unitOptions.ForEach(d => {
                    options = ListsHelper.Add(options, new SelectListItem { Value = d.PropertyName, Text = d.Caption });
                });
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(options, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// GetOnlyPropsCountables is lazy, and ToList runs it inside the try, so reflection
        /// failures become notifications here. The filtered list is returned as a JSON string.
        /// </summary>
        public JsonResult getOnlyCountableProps(List<SelectListItem> du, int rType)
        {
            Notification notification = null;
            List<SelectListItem> countable = new List<SelectListItem>();
            try
            {
                countable = GetOnlyPropsCountables(rType, du).ToList();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(JsonHelper.ToJSONAuto(countable), JsonRequestBehavior.AllowGet);
        }

        public JsonResult getPrintersFromPrintNode() {
            Notification notification = null;
            List<KeyValuePair<string,string>> printers = null;
            try
            {
                SessionInfo sinfo = SessionHelper.GetSessionInfo();
                // The current user is loaded by the session's AOId, and their email and names go
                // to PrintNodeHelper together with the tenant id.
                User user = new UserService(sinfo).Load(sinfo.AOId);
                printers = new PrintNodeHelper(sinfo.TenantId, sinfo.AOId, user.Email, user.Name, user.LastName).GetPrintersList();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            // The printers go back as a JSON string of key/value pairs.
            return Json(JsonHelper.ToJSONAuto(printers), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads the template, then the saved label size named by its SavedLabelSizeId. It then
        /// builds DisplayUnits in three steps: one DisplayProperty per editor field in caption
        /// order, one DisplayComposite per address group, then the countable subset. The response
        /// holds two JSON strings.
        /// </summary>
        public JsonResult getLabelTemplate(int templateId, int recordType, int recordId)
        {
            Notification notification = null;
            LabelTemplateService serviceModel = null;
            LabelEditModel labelTemplateLoaded = null;
            List<SelectListItem> countables = null;
            try
            {
                labelTemplateLoaded = new LabelEditModel();
                serviceModel = new LabelTemplateService(SessionHelper.GetSessionInfo());
                labelTemplateLoaded.LabelTemplate = serviceModel.Load(templateId);
                labelTemplateLoaded.Container = new SavedLabelSizeService(SessionHelper.GetSessionInfo()).Load(labelTemplateLoaded.LabelTemplate.SavedLabelSizeId.Id);

                // An instance of the template's record class is used only for caption lookups.
                // Activator.CreateInstance needs a public parameterless constructor and throws
                // MissingMethodException otherwise.
                Object rtypes = Activator.CreateInstance(DataServiceHelper.GetType(labelTemplateLoaded.LabelTemplate.RecordType));

                labelTemplateLoaded.DisplayUnits = new List<DisplayUnit>();
                int displayOrder = 1;
                List<PropertyUnit> ru = DataServiceHelper.GetPropertyUnits(SessionHelper.GetSessionInfo(), labelTemplateLoaded.LabelTemplate.RecordType, LayoutTypeEnum.Editor, null, false, false);

                foreach (PropertyUnit p in ru.OrderBy(o => o.Caption).ToList())
                {

                    // Plain properties are kept, but for an entity reference only its "Name" child
                    // is kept, and an "UpdateCustomerRecord" child is always dropped. For example,
                    // a reference whose units have children Name and Email yields one row, for
                    // Name.
                    bool notaddress = (!p.IsEntityRef || p.ChildProperty == "Name");
                    if (p.ChildProperty == "UpdateCustomerRecord")
                    {
                        notaddress = false;
                    }
                    if (notaddress)
                    {
                        string label = string.Empty;
                        string pp = p.Key;
                        // For an entity reference the caption is looked up by the parent property,
                        // while PropertyName keeps the full key.
                        if (p.IsEntityRef) pp = p.ParentProperty;

                        DisplayProperty dp = new DisplayProperty
                        {
                            PropertyName = p.Key,
                            Caption = string.IsNullOrEmpty(p.CustomCaption) ? (p.IsCustomField ? p.DisplayName : DataServiceHelper.GetPropertyLabel(rtypes, pp)) : p.CustomCaption,
                            Required = p.IsRequired
                        };

                        if (string.IsNullOrEmpty(dp.Caption))
                            dp.Caption = p.DisplayName;

                        // Numbered from 1 in caption order, counting only kept properties.
                        // Composites get no number.
                        dp.DisplayOrderToFormEdit = displayOrder++;

                        labelTemplateLoaded.DisplayUnits.Add(dp);
                    }
                }


                // Collects writable, saved units whose parent type is one of the four address
                // types, grouped by parent property. For example, two such units under the same
                // parent give one composite keyed by that parent's name.
                foreach (var pu in ru.Where(p =>
                        !p.IsExcludeFromSave &&
                        !p.IsReadOnly
                        && (p.ParentDataType== "Address"
                            || p.ParentDataType == "CustomerAddress"
                            || p.ParentDataType == "PhysicalAddress"
                            || p.ParentDataType == "VendorAddress")).GroupBy(p =>p.ParentProperty))
                {
                    DisplayComposite groupField = new DisplayComposite
                    {
                        PropertyName = pu.Key,
                        Caption =  ReflectionHelper.GetResourceString(pu.Key, typeof(FenneNix.Resources.PropertyNames)),
                        DisplayAs = "PhysicalAddress",
                        LabelTag = TagEnum.InBrackets|TagEnum.InParenthesis
                    };                    
                    labelTemplateLoaded.DisplayUnits.Add(groupField);
                }




                List<SelectListItem> list_selectlistitems = new List<SelectListItem>();

                // OfType keeps only DisplayProperty entries, so address composites are never
                // offered for the countable check.
                labelTemplateLoaded.DisplayUnits.OfType<DisplayProperty>().ToList().ForEach(du =>
                {
                    list_selectlistitems.Add(new SelectListItem() { Text = du.Caption, Value = du.PropertyName });
                });

                countables = GetOnlyPropsCountables((int)labelTemplateLoaded.LabelTemplate.RecordType, list_selectlistitems).ToList();
                if (countables == null) countables = new List<SelectListItem>();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new
            {
                LabelTemplate = JsonHelper.ToJSONAuto(labelTemplateLoaded),
                OnlyCounts = JsonHelper.ToJSONAuto(countables)
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// A lazy iterator that keeps the list's order. For each item it scans the public
        /// properties of a new instance of the record class. It yields the item when a property
        /// whose name matches the item value exactly has type int, decimal, double or float.
        /// Nullable forms such as int? do not match, and an item listed twice is yielded twice. For
        /// example, items for a decimal Quantity and a string Name yield only Quantity.
        /// </summary>
        private IEnumerable<SelectListItem> GetOnlyPropsCountables(int rType, List<SelectListItem> du)
        {
            Object rtypes = Activator.CreateInstance(
                        DataServiceHelper.GetType(
                            DataServiceHelper.GetRecordType(rType)));

            foreach (SelectListItem item in du)
            {
                foreach (PropertyInfo p in rtypes.GetType().GetProperties())
                {
                    if (p.Name == item.Value)
                    {
                        
                        if (p.PropertyType == typeof(int) || p.PropertyType == typeof(decimal) || p.PropertyType == typeof(double)
                            || p.PropertyType == typeof(float))
                        {
                            yield return item;
                        }
                    }
                }
            }
        }
    }
}
