/*
 * Backs the editor for a problem code attached to a repair order item. LoadAll checks the role,
 * fills the problem-code dropdown and the property units, then loads or creates the record and
 * builds a fixed three-tab layout (General, Notes, Custom). LoadData builds an empty record with
 * default custom fields when the id is 0, otherwise it loads the record through a service resolved
 * from Type. The layout step reads PropertyUnits, so it depends on LoadPropertyUnits having run
 * first. SaveData builds a fresh record from the posted form, saves it and returns the id of the
 * saved record.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class RepairOrderItemProblemCodeEditModel : GenericEditorModel<RepairOrderItemProblemCode>, IEditModelExtention
    {
        #region Constructors
        /// <summary>
        /// Passes true to the base, where the other constructor passes false; the flag's meaning
        /// lives in the base class.
        /// </summary>
        public RepairOrderItemProblemCodeEditModel()
            : base(RecordTypeEnum.RepairOrderItemProblemCode, true)
        {
        }
        /// <summary>
        /// Stores the document, line and transaction type for the view; ParentId is left at 0.
        /// </summary>
        public RepairOrderItemProblemCodeEditModel(RecordTypeEnum tranType, int docNo, int lineId)
            : base(RecordTypeEnum.RepairOrderItemProblemCode, false)
        {
            this.DocNo = docNo;
            this.LineId = lineId;
            this.TranType = tranType;
        }
        #endregion

        #region Properties
        public int DocNo { get; set; }
        public int ParentId { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public int LineId { get; set; }
        public List<DisplayContainer> DisplayContainers { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Loads all the deatails
        /// </summary>
        /// <param name="id"></param>
        public void LoadAll(int id)
        {
            // CheckRole gets true for a new record (id 0) and false for an existing one; LoadData
            // repeats the same check.
            CheckRole(id == 0);

            // The order is lookups, property units, data, then layout; the layout's Custom tab is
            // built from the PropertyUnits filled by the second call.
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(id);
            this.LoadDisplayContainers();
        }

        /// <summary>
        /// loads the data
        /// </summary>
        /// <param name="id"></param>
        public override void LoadData(int id)
        {
            CheckRole(id == 0);
            if (id == 0)
            {
                // A new record gets its custom fields set up from its own custom field table, with
                // no definitions passed in.
                Data = new RepairOrderItemProblemCode();
                CustomFieldDataService cService = new CustomFieldDataService(base.AppSession);
                Data.CustomFields = cService.SetupCustomFields(Data.CustomFieldTable, null, true);
            }
            else
            {
                // The service is resolved from Type at runtime and Load is bound late, so a
                // service without a matching Load fails only when this line runs.
                dynamic data = DataServiceHelper.GetService(Type, base.AppSession);
                Data = data.Load(id);
            }

        }
        /// <summary>
        /// loads layouts
        /// </summary>
        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            TabsContainer dispHeader = new TabsContainer();
            dispHeader.DisplayOrder = 2;
            dispHeader.Tabs = new List<ITabContainer>();

            PropTabContainer generalTab = new PropTabContainer();
            generalTab.PropertiesContainers = new List<PropertiesContainer>();

            // Tab ids join the record type's name with a suffix, so the General, Notes and Custom
            // ids stay distinct for this record type.
            generalTab = new PropTabContainer
            {
                Id = Type.ToString() + "General",
                DisplayOrder = 1,
                Caption = Resources.MiscLabels.General
            };
            generalTab.PropertiesContainers = new List<PropertiesContainer>();

            PropertiesContainer firstContainer = new PropertiesContainer();
            firstContainer.DisplayOrder = 1;
            firstContainer.DisplayUnits = new List<DisplayUnit>();
            firstContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "ProblemCodeRef" });
            generalTab.PropertiesContainers.Add(firstContainer);

            dispHeader.Tabs.Add(generalTab);

            PropTabContainer notesTab = new PropTabContainer
            {
                Id = Type.ToString() + "Notes",
                DisplayOrder = 2,
                Caption = Resources.MiscLabels.Notes
            };
            notesTab.PropertiesContainers = new List<PropertiesContainer>();

            PropertiesContainer notesFirstContainer = new PropertiesContainer();
            notesFirstContainer.DisplayUnits = new List<DisplayUnit>();
            // Description and Comments sit in separate containers at rows 1 and 2, both with
            // vertical orientation.
            notesFirstContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "Description", Orientation = OrientationEnum.Vertical });
            notesTab.PropertiesContainers.Add(notesFirstContainer);

            PropertiesContainer notesSecondContainer = new PropertiesContainer();
            notesSecondContainer.DisplayUnits = new List<DisplayUnit>();
            notesSecondContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 2, PropertyName = "Comments", Orientation = OrientationEnum.Vertical, });
            notesTab.PropertiesContainers.Add(notesSecondContainer);
            dispHeader.Tabs.Add(notesTab);

            PropTabContainer customTab = new PropTabContainer
            {
                Id = Type.ToString() + "Custom",
                DisplayOrder = 3,
                Caption = Resources.MiscLabels.Custom
            };

            customTab.PropertiesContainers = new List<PropertiesContainer>();

            PropertiesContainer customPropContainer = new PropertiesContainer();
            customPropContainer.DisplayUnits = new List<DisplayUnit>();

            // Custom fields are laid out down column 1 in the order PropertyUnits lists them; with
            // three custom fields they take rows 1, 2 and 3, and with none the Custom tab is still
            // added with an empty container.
            int i = 1;
            foreach (PropertyUnit prop in PropertyUnits.Where(x => x.ParentProperty == "CustomFields"))
            {
                customPropContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, ShowLabel = true, Row = i, PropertyName = prop.Key });
                i++;
            }
            customTab.PropertiesContainers.Add(customPropContainer);
            dispHeader.Tabs.Add(customTab);
            DisplayContainers.Add(dispHeader);
        }

        /// <summary>
        /// Loads the lookup list for the rep order problem code
        /// </summary>
        public override void LoadLookupLists()
        {

            List<FilterField> filters = new List<FilterField>();
            // Only problem codes whose IsActive yes/no field equals 1 are offered.
            filters.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            dynamic itemCodeService = new ProblemCodeService(AppSession);
            // The dynamic call's result is cast to List<ProblemCode>, so a different return type
            // fails here at runtime.
            var problemCodeList = (List<ProblemCode>)itemCodeService.List(filters);
            IEnumerable<SelectListItem> problemCodes = problemCodeList.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            // The key matches the ProblemCodeRef property placed on the General tab, which ties
            // this list to that field.
            LookupLists.Add("ProblemCodeRef", problemCodes);
        }
        /// <summary>
        /// saves the dta
        /// </summary>
        /// <param name="formCollection"></param>
        /// <returns></returns>
        public override int SaveData(FormCollection formCollection)
        {
            // Saving always starts from a new record with default custom fields, whatever Data
            // held before; its values come only from the posted form.
            Data = new RepairOrderItemProblemCode();
            CustomFieldDataService cService = new CustomFieldDataService(base.AppSession);
            Data.CustomFields = cService.SetupCustomFields(Data.CustomFieldTable, null, true);
            // The custom field schema is loaded before parsing so CustomFieldDefinitions is
            // available to the form parser.
            GetCustomFieldSchema();
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);
            RepairOrderItemProblemCodeService service = new RepairOrderItemProblemCodeService(base.AppSession);
            // Data is replaced by the object the service returns, and that object's Id is the
            // result.
            Data = service.Save(Data);
            return Data.Id;
        }
        #endregion
    }
}
