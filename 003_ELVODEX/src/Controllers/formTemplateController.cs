/*
 * Serves the AJAX calls of a form template editor: most actions read JSON posted in form fields
 * (the edited form model, property units, line-item detail options or a form container), pass it
 * to FormContainerPreviewModel or a service, and answer with JSON holding rendered partial-view
 * HTML, a CSS string or updated model data. The edited model is not kept on the server; each
 * action deserializes it from the request and sends the changed copy back, in several actions as a
 * JSON string nested inside the JSON response. Before rendering the line-item details partial,
 * actions put "DetailsType" and "rType" into TempData so those values exist while it renders.
 * Errors caught inside an action are logged and answered with a Notification object in place of
 * the usual payload, so callers must tell the two shapes apart. saveFormConfig writes the template
 * through FormEditModelService, and revertToDefaultFormEdit resets stored data and redirects back
 * to Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Controlador que gestiona la edición de formularios
    /// </summary>
    public class formTemplateController : RenderToStringController
    {
        public ActionResult Index()
        {
            // Renders the editor page. revertToDefaultFormEdit and resetFormEdit redirect here
            // with type and id route values, which this action does not take as parameters.
            return View();
        }

        /// <summary>
        /// Obtiene las secciones a ser mostradas al cambiar el filtro
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public JsonResult getDataTabHtml(FormCollection form)
        {
            // Builds the HTML for one section tab. It finds the requested section in the posted
            // model, splits its display units into subsections with GetDisplayUnitbySection, gives
            // each subsection a grid row and column, loads lookup lists and renders _dataTab. The
            // JSON result is the HTML string on success or a Notification on failure.
            Notification notification = null;
            string htmlResponse = string.Empty;

            FormObjectModel modelEdit = null;
            FormContainerPreviewModel model = null;

            try
            {

                // The whole edited form comes from the client on every call; a null or malformed
                // modelEdit fails here or at the section lookup and ends in the catch block.
                modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);

                FormSectionEnum sectionType = DataServiceHelper.GetFormSection(Convert.ToInt32(form["sectionType"]));
                RecordTypeEnum rt = DataServiceHelper.GetRecordType(Convert.ToInt32(form["recordType"]));
                // First() throws InvalidOperationException when the posted model has no section of
                // the requested type; the catch turns that into a notification instead of HTML.
                FormSection section = modelEdit.Sections.Where(s => s.Type == sectionType).First();

                List<FormContainerDataTab> subSections = null;

                model = new FormContainerPreviewModel(rt, false, false);

                var propertyUnits = JsonHelper.ToObjectAuto<List<PropertyUnit>>(form["propertyUnits"]);

                // The computed subsections are both stored on the model for the view and
                // positioned by the switch below, which edits the same objects.
                subSections = model.GetDisplayUnitbySection(section, propertyUnits);
                model.DataTab = subSections;

                model.Data = new FormEditModel();
                model.Data.Container = modelEdit;
                // The dictionary is created fresh, so it holds exactly one entry: the posted
                // property units under the current record type.
                model.Data.PropertyUnits = new Dictionary<RecordTypeEnum, List<PropertyUnit>>();
                model.Data.PropertyUnits.Add(rt, propertyUnits);
                model.SectionType = sectionType;

                #region creando modelo para el partialView

                // Places subsections on a small grid read by the partial. Header uses three rows
                // of two columns: MasterLeft (1,1) and CenterRight (1,2) share row 1, CenterLeft
                // (2,1) and MasterRight (2,2) share row 2, and the Bottom pair fills row 3. Items
                // puts DocDetail at (1,1); Footer puts FooterLeft and FooterRight side by side on
                // row 1. Subsection types not listed, and sections with no case here, keep
                // whatever datarow and datacolumn they already had.
                switch (sectionType)
                {
                    case FormSectionEnum.Header:

                        foreach (var st in subSections)
                        {
                            switch (st.Type)
                            {
                                case FormSubSectionEnum.MasterLeft:
                                    st.datarow = 1;
                                    st.datacolumn = 1;
                                    break;
                                case FormSubSectionEnum.MasterRight:
                                    st.datarow = 2;
                                    st.datacolumn = 2;
                                    break;
                                case FormSubSectionEnum.CenterRight:
                                    st.datarow = 1;
                                    st.datacolumn = 2;
                                    break;
                                case FormSubSectionEnum.CenterLeft:
                                    st.datarow = 2;
                                    st.datacolumn = 1;
                                    break;
                                case FormSubSectionEnum.BottomLeft:
                                    st.datarow = 3;
                                    st.datacolumn = 1;
                                    break;
                                case FormSubSectionEnum.BottomRight:
                                    st.datarow = 3;
                                    st.datacolumn = 2;
                                    break;
                            }
                        }

                        break;

                    case FormSectionEnum.Items:

                        foreach (var st in subSections)
                        {
                            switch (st.Type)
                            {
                                case FormSubSectionEnum.DocDetail:
                                    st.datarow = 1;
                                    st.datacolumn = 1;
                                    break;
                            }
                        }

                        break;

                    case FormSectionEnum.Footer:

                        foreach (var st in subSections)
                        {
                            switch (st.Type)
                            {
                                case FormSubSectionEnum.FooterLeft:
                                    st.datarow = 1;
                                    st.datacolumn = 1;
                                    break;
                                case FormSubSectionEnum.FooterRight:
                                    st.datarow = 1;
                                    st.datacolumn = 2;
                                    break;
                            }
                        }

                        break;
                }

                #endregion

                // The partial receives an empty FormTemplate that carries only the record type,
                // alongside the same record type on Data itself.
                model.Data.FormTemplate = new FormTemplate();
                model.Data.FormTemplate.RecordType = rt;
                model.Data.RecordType = rt;
                // Lookup lists are loaded after Data, its container, property units and record
                // type are all filled in, just before the render.
                model.LoadLookupLists();

                htmlResponse = RenderPartialViewToString("~/Views/templateNewFormEdit/_dataTab.cshtml", model);
            }
            catch (Exception ex)
            {
                // Failures are logged, then wrapped by SessionHelper into a notification whose
                // layout is forced to None for an AJAX caller rather than a full page.
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            // notification is only set in the catch block, so a non-null value means the render
            // did not finish.
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(htmlResponse, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Obtiene las propiedades para el lineItemDetails
        /// </summary>
        /// <param name="form">Formulario</param>
        /// <returns>Propiedades</returns>
        public JsonResult getPropertieUnitsHtmlForDetailsOptions(FormCollection form)
        {
            // Chooses which display units feed the line-item details panel, then renders two
            // partials from that one list: the properties list and the field preview. There are
            // three sources, tried in order: the units already on the edited model, the units in
            // the posted detail option, or a freshly built default list for the record type and
            // detail type.
            Notification notification = null;
            string responseFromServer = string.Empty;
            string responseFromServerToProperties = string.Empty;

            FormObjectModel modelEdit = null;
            IEnumerable<DisplayUnit> displayUnits = new List<DisplayUnit>();

            DetailsOption detailOption = null;
            try
            {
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(Convert.ToInt32(form["rType"]));
                detailOption = JsonHelper.ToObjectAuto<DetailsOption>(form["detailOption"]);
                modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);

                DisplayDetailsLineItemsEnum detailType = DataServiceHelper.GetDisplayDetailsLineItemsEnum(Convert.ToInt32(form["detailType"]));
                // Convert.ToBoolean accepts "true" or "false"; a missing field makes ToLower
                // throw, which lands in the catch block.
                bool isOnLoad = Convert.ToBoolean((form["isOnLoadPage"]).ToLower());

                // Existing units are reused only when the model already has some, its detail type
                // matches both the posted option and the requested detailType, and this is not the
                // first load. Example: model type 2 with 3 units, posted option type 2, detailType
                // 2, isOnLoad false gives reuse; the same values with isOnLoad true fall to the
                // else branch.
                if (modelEdit.DetailsOption.DisplayUnits.Count > 0 && modelEdit.DetailsOption.Type == detailOption.Type && (int)detailType == modelEdit.DetailsOption.Type && !isOnLoad)
                {
                    displayUnits = modelEdit.DetailsOption.DisplayUnits;

                    TempData["DetailsType"] = modelEdit.DetailsOption.Type;
                }
                else
                {
                    // The model's detail option is replaced by an empty one here; the lines after
                    // the catch block fill its units, IsNotStyle and Type from the chosen list and
                    // the posted detailType.
                    modelEdit.DetailsOption = new DetailsOption();
                    // Second source: the client's own detail option, used when its type equals the
                    // requested detail type.
                    if ((int)detailType == detailOption.Type)
                    {
                        displayUnits = detailOption.DisplayUnits;

                        TempData["DetailsType"] = detailOption.Type;
                    }
                    else
                    {
                        // Third source: a default unit list built from the record type and detail
                        // type when neither posted option matches.
                        FormContainerPreviewModel model = new FormContainerPreviewModel(recordType, false, true);
                        displayUnits = model.GetPropertyUnitsListToDetailsLineItemOtions(detailType, null);

                        TempData["DetailsType"] = detailType;
                    }
                }

                //Respuesta de las propiedades
                responseFromServerToProperties = RenderPartialViewToString("~/Views/templateNewFormEdit/propertiesView/_detailsLineItem.cshtml", displayUnits.OfType<DisplayProperty>().ToList());
                // rType is put into TempData after the properties partial has rendered and before
                // the fields partial renders; DetailsType was set in the branch above, before both
                // renders.
                TempData["rType"] = (int)recordType;

                //Respuesta de los Campos
                responseFromServer = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/lineitemsDetailsSectionView/_lineitemDetails.cshtml", displayUnits.OfType<DisplayProperty>().ToList());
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


            // Runs only on success. Both renders and this list keep only the DisplayProperty items
            // of displayUnits. When the reuse branch was taken this edits the model's existing
            // option object in place. Example: a detailType that maps to Style stores IsNotStyle
            // false and the Style value as Type. The option goes back as dOp so the client can
            // post it again.
            modelEdit.DetailsOption.DisplayUnits = displayUnits.OfType<DisplayProperty>().ToList();
            modelEdit.DetailsOption.IsNotStyle = (DataServiceHelper.GetDisplayDetailsLineItemsEnum(Convert.ToInt32(form["detailType"]))) != DisplayDetailsLineItemsEnum.Style;
            modelEdit.DetailsOption.Type = (int)DataServiceHelper.GetDisplayDetailsLineItemsEnum(Convert.ToInt32(form["detailType"]));

            return Json(new { propertiesView = responseFromServerToProperties, htmlView = responseFromServer, dOp = modelEdit.DetailsOption }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Método para añadir o remover las propiedades de las opciones de Detalles de Linea
        /// </summary>
        /// <param name="form">Formulario</param>
        /// <returns>Modelo de la clase FormObjectModel</returns>
        public JsonResult add_remove_props_FromDetailsOptions(FormCollection form)
        {
            // Switches one property of the line-item details on or off inside the posted detail
            // option, then re-renders the details partial from the changed list. The response
            // carries the updated option as dOp so the client can send it on the next call.
            Notification notification = null;

            DetailsOption detailsOption = default(DetailsOption);

            string result = string.Empty;

            bool isActive = false;
            string responseFromServerToProperties = string.Empty;

            try
            {
                detailsOption = JsonHelper.ToObjectAuto<DetailsOption>(form["dOptions"]);
                result = form["propertyname"];
                // "val" must read true or false after lowering its case; any other text throws
                // FormatException and a missing field throws NullReferenceException, both turned
                // into a notification.
                isActive = Convert.ToBoolean((form["val"]).ToLower());
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(Convert.ToInt32((form["rType"]).ToLower()));

                // The call's return value is not used; the render and the dOp response below use
                // detailsOption.DisplayUnits as it stands after this call.
                FormContainerPreviewModel.SetDisplayPropertyInUseToDetailsLineItemOptions(detailsOption.DisplayUnits, result, isActive);

                // Both TempData entries are set before the render so the partial, rendered in this
                // same request, can read them.
                TempData["DetailsType"] = detailsOption.Type;
                TempData["rType"] = (int)recordType;
                responseFromServerToProperties = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/lineitemsDetailsSectionView/_lineitemDetails.cshtml", detailsOption.DisplayUnits);
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new { dOp = detailsOption, view = responseFromServerToProperties }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Metodo para para altenar los campos que estan en uso el modelo de la vista nueva
        /// </summary>
        /// <param name="form">Parametros</param>
        /// <returns>Arreglos de las propiedades</returns>
        public JsonResult editProperty(FormCollection form)
        {
            // Adds or removes one property in a given section and subsection of the posted model
            // through ChangeUsedPropertys, then re-renders that whole section. The response
            // returns the HTML, the changed model as a JSON string, and the section, subsection
            // and property name so the client knows what was touched.
            Notification notification = null;
            string result = String.Empty;
            FormObjectModel modelEdit = null;
            FormContainerPreviewModel model = null;
            List<PropertyUnit> propertyUnits = null;

            // Held as dynamic, so the enum comparisons below are bound at run time and ToString in
            // the response yields the enum member name, such as "Header".
            dynamic section = null;
            dynamic subsection = null;
            string propertyName = string.Empty;
            string responseFromServer = string.Empty;

            try
            {
                modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);
                propertyUnits = JsonHelper.ToObjectAuto<List<PropertyUnit>>(form["propertyUnits"]);
                section = DataServiceHelper.GetFormSection(Convert.ToInt32(form["sectionType"]));
                subsection = DataServiceHelper.GetFormSubSectionEnum(Convert.ToInt32(form["subsectionType"]));
                RecordTypeEnum rType = DataServiceHelper.GetRecordType(Convert.ToInt32(form["recordType"]));
                propertyName = form["propertyName"];

                // A missing isChecked value converts to false, and Convert.ToBoolean does not care
                // about letter case.
                bool isChecked = Convert.ToBoolean(form["isChecked"]);

                model = new FormContainerPreviewModel(rType, false, false);
                modelEdit = model.ChangeUsedPropertys(modelEdit, propertyName, subsection, section, isChecked);

                #region verificando que la propiedad no este repetida

                // A null result from ChangeUsedPropertys is read as an attempt to add a property
                // that is already in use; the caller gets a notification carrying the
                // DoNotRepeatProp resource message and no HTML.
                if (modelEdit == null)
                {
                    notification = new Notification();
                    notification.Message = Resources.UIMsgs.DoNotRepeatProp;
                }
                else
                {
                    #region creando modelo para el partialView

                    model.Data = new FormEditModel();
                    model.Data.Container = modelEdit;
                    model.Data.PropertyUnits = new Dictionary<RecordTypeEnum, List<PropertyUnit>>();
                    model.Data.PropertyUnits.Add(rType, propertyUnits);
                    model.Data.RecordType = rType;

                    #endregion

                    // Only Header and Items have their own partial; any other section value
                    // renders the footer partial.
                    if (section != null)
                    {
                        if (section == FormSectionEnum.Header)
                        {
                            responseFromServer = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/_header.cshtml", model);
                        }
                        else if (section == FormSectionEnum.Items)
                        {
                            responseFromServer = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/_items.cshtml", model);
                        }
                        else
                        {
                            responseFromServer = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/_footer.cshtml", model);
                        }
                    }
                }

                #endregion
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
            // Reached only when no notification was set, so section and subsection were assigned
            // and ToString on them does not run against null.
            return Json(new
            {
                htmlView = responseFromServer,
                modelEdit = JsonHelper.ToJSONAuto<FormObjectModel>(modelEdit),
                section = section.ToString(),
                subsection = subsection.ToString(),
                propertyName = propertyName
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Editor de formulario de css para el logo
        /// </summary>
        /// <param name="form">Campos del formulario</param>
        /// <returns>Respuesta de la solicitud</returns>
        [HttpPost]
        public JsonResult formLogoEditor(FormCollection form)
        {
            // Rewrites the logo part of the stylesheet. EditFormLogo receives the property name,
            // the posted form container, the current CSS and the new value, and its returned CSS
            // is sent back as the response; nothing is saved on the server.
            Notification notification = null;
            FormObjectModel modelEdit = null;
            string response = string.Empty;

            try
            {
                FormContainerPreviewModel model = new FormContainerPreviewModel();

                modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);
                string propName = form["propertyName"];
                string css = form["css"];

                css = model.EditFormLogo(propName, modelEdit.FormContainer, css, form["value"]);

                response = css;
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
            return Json(response, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Editor de formulario de css para el Barcode
        /// </summary>
        /// <param name="form">Campos del formulario</param>
        /// <returns>Respuesta de la solicitud</returns>
        [HttpPost]
        public JsonResult formBarcodeEditor(FormCollection form)
        {
            // Same flow as formLogoEditor but for the barcode block: EditFormBarcode produces the
            // new CSS from the property name, container, current CSS and value, and the result is
            // returned unsaved.
            Notification notification = null;
            FormObjectModel modelEdit = null;
            string response = string.Empty;

            try
            {
                FormContainerPreviewModel model = new FormContainerPreviewModel();

                modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);
                string propName = form["propertyName"];
                string css = form["css"];

                css = model.EditFormBarcode(propName, modelEdit.FormContainer, css, form["value"]);

                response = css;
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
            return Json(response, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Editor de formulario de css para el Color
        /// </summary>
        /// <param name="form">Campos del formulario</param>
        /// <returns>Respuesta de la solicitud</returns>
        [HttpPost]
        public JsonResult colorEditor(FormCollection form)
        {
            // Returns the stylesheet produced by EditColor from the current CSS and the posted
            // value; nothing is stored on the server.
            Notification notification = null;
            string response = string.Empty;

            try
            {
                FormContainerPreviewModel model = new FormContainerPreviewModel();

                FormObjectModel modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);
                string propName = form["propertyName"];
                string css = form["css"];

                css = model.EditColor(css, form["value"]);

                response = css;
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
            return Json(response, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Método que guarda los cambios hechos en la Edicion del Formato de la Plantilla
        /// </summary>
        /// <param name="form">Valores de los campos de la vista</param>
        /// <returns>Modelo con los cambios hechos</returns>
        public JsonResult saveFormConfig(FormCollection form)
        {
            // Saves the edited layout. It loads the stored template to keep its TemplateText, sets
            // ModifiedDate to the posted time plus one minute, stores the raw modelEdit JSON in
            // FormContainerJson and saves through FormEditModelService. On success the response
            // carries the saved modification time in international format and the saved record's
            // id.
            Notification notification = null;
            FormEditModel model = default(FormEditModel);

            var actualModified = GlobalizeHelper.GetInternationFormat(DateTime.Now);
            int newId = 0;
            try
            {
                // This form Id replaces formTemplate.Id only after the stored template has been
                // loaded by the Id inside the posted JSON, so the two ids can differ.
                int id = Convert.ToInt32(form["Id"]);
                var formTemplate = JsonHelper.ToObjectAuto<FormTemplate>(form["formtemplate"]);

                //Guardamos el codigo HTML que se habia guardado antes
                var baseFormTemplate = new FormTemplateService(SessionHelper.GetSessionInfo())
                    .Load(formTemplate.Id);
                // A Load that returns null makes this line throw NullReferenceException, which
                // ends in a notification.
                formTemplate.TemplateText = baseFormTemplate.TemplateText;

                //Actualizamos la hora de modificacion en el formato de la plantilla para no perder cambios
                #region Tiempo de modificacion de plantilla

                //Obteiendo la hora de modificacion de la plantilla
                var ModifiedDate = form["ModifiedDate"];

                //Agregandole 1 minuto a la plantilla
                formTemplate.RecordInfo.ModifiedDate = Convert.ToDateTime(ModifiedDate).AddMinutes(1);

                #endregion
                // ModifiedDate is by now the posted time plus one minute: a posted 10:15 is saved
                // as 10:16, and a missing value converts to DateTime.MinValue before the minute is
                // added. The modelEdit string is stored exactly as posted, without being parsed.
                formTemplate.FormContainerJson = form["modelEdit"];
                formTemplate.Id = id;

                //Guardando el formatoo de la plantilla
                var saveFormTemplate = new FormEditModelService(SessionHelper.GetSessionInfo())
                    .Save(formTemplate);

                //Obteniendo el tiempo de modificacion del formato de la plantilla
                actualModified = GlobalizeHelper.GetInternationFormat(saveFormTemplate.RecordInfo.ModifiedDate.Value);
                // FormId in the response is the id on the record returned by Save, and
                // ModifiedDate above is taken from that record too, replacing the start-of-request
                // time.
                newId = saveFormTemplate.Id;
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(new
            {
                modelEdit = JsonHelper.ToJSONAuto<FormEditModel>(model),
                ModifiedDate = actualModified,
                FormId = newId
            }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult fontEditor(FormCollection form)
        {
            // The property name picks the editor: exactly "ItemFontColor" (the match is
            // case-sensitive) goes to EditItemColor with only the CSS and value, and every other
            // name goes to EditFont along with the posted form container. The resulting CSS is
            // returned unsaved.
            Notification notification = null;
            FormObjectModel modelEdit = null;
            string response = string.Empty;

            try
            {
                FormContainerPreviewModel model = new FormContainerPreviewModel();

                modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);
                string propName = form["propertyName"];
                string css = form["css"];

                if (propName == "ItemFontColor")
                {
                    css = model.EditItemColor(css, form["value"]);
                }
                else
                {
                    css = model.EditFont(propName, css, form["value"], modelEdit.FormContainer);
                }

                response = css;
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
            return Json(response, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult marginEditor(FormCollection form)
        {
            // Margin changes follow the font pattern: EditMarging takes the property name, current
            // CSS, new value and form container and returns the CSS sent back to the client.
            Notification notification = null;
            FormObjectModel modelEdit = null;
            string response = string.Empty;

            try
            {
                FormContainerPreviewModel model = new FormContainerPreviewModel();

                modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);
                string propName = form["propertyName"];
                string css = form["css"];

                css = model.EditMarging(propName, css, form["value"], modelEdit.FormContainer);

                response = css;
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
            return Json(response, JsonRequestBehavior.AllowGet);
        }

        public ActionResult revertToDefaultFormEdit(int id, int type)
        {
            // Resets the stored form container JSON of template id to its default, then loads a
            // SavedTemplateEditModel for the template type. It then redirects to the editor Index
            // with the same type and id. On failure the notification is stored in session and the
            // browser is sent to the notification page with the stored id.
            Notification notification = null;

            try
            {
                var service = new FormEditModelService(SessionHelper.GetSessionInfo());
                service.RevertToDefaultFormContainerJson(id);

                var editModel = new SavedTemplateEditModel(EnumHelper<TemplateTypeEnum>.ParseInt(type));
                editModel.LoadAll(id);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { notificationId = SessionHelper.SaveNotificationInSession(notification) });
            }

            return RedirectToAction("Index", "formTemplate", new { type = type, id = id });
        }

        public ActionResult resetFormEdit(int id, int type)
        {
            // Changes nothing on the server; it only redirects to the same editor route as
            // revertToDefaultFormEdit, so the page reloads from stored data.
            return RedirectToAction("Index", "formTemplate", new { type = type, id = id });
        }

        /// <summary>
        /// Metodo para reordenar las propiedades del formato
        /// </summary>
        /// <param name="form">Parametros de la solicitud</param>
        /// <returns>Arreglo de las propiedades reordenadas</returns>
        public JsonResult reorderPropertiesToPreview(FormCollection form)
        {
            // No reordering happens here: the section is re-rendered from the model and property
            // units exactly as posted. The response returns the HTML, the model as a JSON string
            // and the section name.
            Notification notification = null;
            _ = string.Empty;
            FormContainerPreviewModel model = null;
            string responseFromServer = string.Empty;

            // Dynamic, so the Add call below that puts it in the record-type dictionary is bound
            // at run time.
            dynamic propertyUnits;

            FormObjectModel modelEdit = null;
            // Parsed before the try block, so conversion errors here are not turned into a
            // notification; a missing value is passed on as 0.
            FormSectionEnum sectionType = DataServiceHelper.GetFormSection(Convert.ToInt32(form["sectionType"]));
            try
            {
                modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(form["modelEdit"]);
                propertyUnits = JsonHelper.ToObjectAuto<List<PropertyUnit>>(form["propertyUnits"]);

                RecordTypeEnum rt = DataServiceHelper.GetRecordType(Convert.ToInt32(form["recordType"]));

                model = new FormContainerPreviewModel(rt, false, false);
                model.Data = new FormEditModel();
                model.Data.Container = modelEdit;
                model.Data.PropertyUnits = new Dictionary<RecordTypeEnum, List<PropertyUnit>>();
                model.Data.PropertyUnits.Add(rt, propertyUnits);
                model.Data.RecordType = rt;

                // Any section type other than these three leaves responseFromServer empty while
                // still returning the model.
                switch (sectionType)
                {
                    case FormSectionEnum.Header:

                        responseFromServer = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/_header.cshtml", model);
                        break;

                    case FormSectionEnum.Items:

                        responseFromServer = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/_items.cshtml", model);
                        break;

                    case FormSectionEnum.Footer:

                        responseFromServer = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/_footer.cshtml", model);
                        break;
                }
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

            #region Devolvemos resultado a la vista

            return Json(
                        new
                        {
                            htmlView = responseFromServer,
                            modelEdit = JsonHelper.ToJSONAuto<FormObjectModel>(modelEdit),
                            sectionType = sectionType.ToString()
                        }, JsonRequestBehavior.AllowGet);

            #endregion
        }

        /// <summary>
        /// Metodo para reordenar las propiedades del lineitems o detalles del formato
        /// </summary>
        /// <param name="collection">Parametros de la solicitud</param>
        /// <returns>Arreglo de las propiedades reordenadas</returns>
        public JsonResult reorderPropertiesLineItemsDetailsPropToPreview(FormCollection collection)
        {
            // Applies a drag-and-drop order to the line-item detail properties.
            // ReorderLineItemsDetailsProps combines the posted new order with the option's units,
            // and the returned list is rendered into the details partial and also sent back as
            // properties.
            Notification notification = null;

            string responseFromServer = string.Empty;
            List<DisplayProperty> DisplayProperties = null;
            DetailsOption detailsOption = null;
            try
            {
                //Recibe la nuevo orden de las propiedades por arrastre
                List<DisplayOrderStruct> newOrder = JsonHelper.ToObjectAuto<List<DisplayOrderStruct>>(collection["neworder"]);


                //Obtiene las propiedades de las opciones
                detailsOption = JsonHelper.ToObjectAuto<DetailsOption>(collection["dOptions"]);

                DisplayProperties = FormContainerPreviewModel.ReorderLineItemsDetailsProps(newOrder, detailsOption.DisplayUnits);
                // The record type is read after the reorder; a missing rType throws at ToLower and
                // ends in a notification.
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(Convert.ToInt32(collection["rType"].ToLower()));

                // Set before the render so the details partial rendered in this request can read
                // the detail type and record type.
                TempData["DetailsType"] = detailsOption.Type;
                TempData["rType"] = (int)recordType;
                responseFromServer = RenderPartialViewToString("~/Views/templateNewFormEdit/sectionsView/lineitemsDetailsSectionView/_lineitemDetails.cshtml", DisplayProperties);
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

            #region Devolvemos resultado a la vista

            return Json(
                        new
                        {
                            htmlView = responseFromServer,
                            properties = DisplayProperties
                        }, JsonRequestBehavior.AllowGet);

            #endregion
        }

        /// <summary>
        /// Obtenemos el css a partir del formContainer
        /// </summary>
        /// <param name="form">Formulario</param>
        /// <returns>Hoja de estilos resultante</returns>
        public JsonResult getCss(FormCollection form)
        {
            // Returns a stylesheet from one of two sources: the stored theme's StyleSheetText when
            // editing a property, or CSS generated from the posted form container.
            string css = string.Empty;
            Notification notification = null;
            try
            {
                // Only the exact string "true" selects the stored theme; "True", an empty value or
                // a missing field all take the generated-CSS branch.
                if (form["IsEditingProp"] != null && (form["IsEditingProp"]) != string.Empty && form["IsEditingProp"] == "true")
                {
                    int Id = Convert.ToInt32(form["id"]);
                    ThemeService service = new ThemeService(SessionHelper.GetSessionInfo());
                    // A Load that returns null makes this line throw NullReferenceException, which
                    // is answered with a notification.
                    css = service.Load(Id).StyleSheetText;
                }
                else
                {
                    FormContainer container = JsonHelper.ToObjectAuto<FormContainer>(form["formContainer"]);
                    css = FormContainerPreviewModel.ProcessStyleCSS(container);
                }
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
            return Json(css, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Guarda los filtros de los grids
        /// </summary>
        /// <param name="collection">Parametros</param>
        /// <returns>Mensajes de resultado</returns>
        public JsonResult saveFilters(FormCollection collection)
        {
            // Copies the grid filters from the posted list state onto the edited model and returns
            // both as JSON strings; nothing is stored on the server.
            Notification notification = null;

            // Both values are deserialized before the try block, so a failure here does not become
            // a notification.
            NCListJson newGridFilter = JsonHelper.ToObjectAuto<NCListJson>(collection["info"]);
            FormObjectModel modelEdit = JsonHelper.ToObjectAuto<FormObjectModel>(collection["modelEdit"]);

            try
            {

                // A null newGridFilter or modelEdit throws here; the catch builds a notification
                // straight from the exception message rather than through SessionHelper.
                modelEdit.Filters = newGridFilter.Filters;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification();
                notification.Message = ex.Message;
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new { filter = JsonHelper.ToJSONAuto<NCListJson>(newGridFilter), modelEdit = JsonHelper.ToJSONAuto<FormObjectModel>(modelEdit) }, JsonRequestBehavior.AllowGet);
        }
    }
}
