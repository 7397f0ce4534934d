/*
 * Drives the value adjustment editor. LoadAll checks the role, builds the editor layout, fills the
 * account and class dropdowns, then loads an existing document or creates a new one and keeps it
 * in session state. SaveData ignores any loaded state: it builds a fresh ValueAdjustment from the
 * posted form, keyed by the form's Id, attaches custom fields, saves it through
 * ValueAdjustmentService and records history. The record type passed to the constructor selects
 * the layout, the loading service and the history label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    /// <summary>
    /// Class ValueAdjustmentBaseEditModel.
    /// </summary>
    public class ValueAdjustmentBaseEditModel : GenericEditorModel<ValueAdjustment>, IEditModelExtention
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueAdjustmentBaseEditModel"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public ValueAdjustmentBaseEditModel(RecordTypeEnum type)
            : base(type, false)
        {
            this.MenuId = MenuConst.VALUEADJUSTMENT_EDIT;
        }
        
        /// <summary>
        /// Gets or sets the display containers.
        /// </summary>
        /// <value>The display containers.</value>
        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// Gets or sets the parent id.
        /// </summary>
        /// <value>The parent id.</value>
        public int ParentId
        {
            // Always reads 0, and any assigned value is discarded.
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Loads the display containers.
        /// </summary>
        public void LoadDisplayContainers()
        {
            LayoutEditorModel model = new LayoutEditorModel();
            DisplayContainers = model.GetDisplayContainer(this.Type, LayoutTypeEnum.Editor, this.PropertyUnits, this.Data, false, false, false, null);

            // The editor wraps the containers just loaded, so this must follow
            // GetDisplayContainer.
            LayoutEditor editor = new LayoutEditor(this.DisplayContainers);
            // DocNo is shown but not editable, which matches SaveData taking the number from the
            // Id field instead.
            editor.ToggleDisableDisplayUnit("DocNo", true);
        }

        /// <summary>
        /// Loads the lookup lists.
        /// </summary>
        public override void LoadLookupLists()
        {
            List<FilterField> filter = new List<FilterField>();
            // Only active records are listed; the second filter also drops accounts whose
            // AccountType is NonPosting.
            filter.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            //Get the account types for display.
            filter.Add(new FilterField { FilterValueArray = "NonPosting", PropertyName = "AccountType", Operator = FilterOpEnum.ncNotEqualTo });
            AccountTypeService accountTypeService = new AccountTypeService(this.AppSession);
            // Maps each account type ID to its name for the labels below; ToDictionary throws if
            // two types share an ID.
            var accountTypes = accountTypeService.List().ToDictionary(i => i.NCAccountTypeID, i => i.AccountType);
            // account
            dynamic accountService = new AccountService(this.AppSession);
            // Accounts are ordered by AccountType and labelled with the type name when it is
            // known, for example "Cash [Bank]", otherwise just the full name.
            var accountList = ((List<Account>)accountService.List(filter)).OrderBy(o => o.AccountType)
                .Select(a => new SelectListItem()
                {
                    Value = a.Id.ToString(),
                    Text = a.FullName + (accountTypes.ContainsKey(a.AccountType)?" [" + accountTypes[a.AccountType] + "]":"")
                });
            LookupLists.Add("AccountRef", accountList);

            // class
            dynamic classService = new ClassService(this.AppSession);
            //Remove the AccountType filter added in the previous code block so that it doesn't affect the other queries.
            filter.RemoveAll(f => (f.PropertyName != "IsActive"));
            // By this point the filter holds only the IsActive condition.
            var classList = ((List<Class>)classService.List(filter))
                .Select(a => new SelectListItem()
                {
                    Value = a.Id.ToString(),
                    Text = a.FullName
                });
            LookupLists.Add("ClassRef", classList);
        }

        /// <summary>
        ///     Saves the data.
        /// </summary>
        /// <param name="formCollection">The form collection.</param>
        /// <returns>System.Int32.</returns>
        public override int SaveData(FormCollection formCollection)
        {
            // A missing Id converts to 0, since Convert.ToInt32 returns 0 for a null string.
            int docNo = System.Convert.ToInt32(formCollection["Id"]);
            // Removed so form parsing cannot overwrite the number taken from Id.
            formCollection.Remove("DocNo");
            ValueAdjustmentService service = new ValueAdjustmentService(this.AppSession);
            DocNoHelper docNoHelper = new DocNoHelper(this.AppSession);
            Data = new ValueAdjustment();
            Data.DocNo = docNo;
            // Whether the save is an insert or an update is decided by the helper from DocNo
            // alone.
            Data.IsNew = docNoHelper.IsNew(Data);
            // Runs before CustomFieldDefinitions is used to set up and parse the custom fields.
            this.GetCustomFieldSchema();
            CustomFieldDataService customFieldService = new CustomFieldDataService(this.AppSession);
            Data.CustomFields = customFieldService.SetupCustomFields(Data.CustomFieldTable, this.CustomFieldDefinitions);
            FormParsingHelper.ParseFormsCollection(Data, formCollection, this.CustomFieldDefinitions);
            service.Save(Data);
            // The history label is the type's display name plus the number, for example "Value
            // Adjustment - 42".
            SessionHelper.SaveRecordHistory(this.AppSession, this.Type, this.Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type) + " - " + this.Data.DocNo);
            return this.Data.DocNo;
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="docNo">The document no</param>
        public override void LoadData(int docNo)
        {
            Data = new ValueAdjustment();
            // A docNo of 0 means a new document; it gets a number from DocNoHelper plus
            // initialized dates and custom fields.
            if (docNo == 0)
            {
                //Assign intent to this Doc
                Data.IsNew = true;
                DocNoHelper docNoHelper = new DocNoHelper(this.AppSession);
                Data.DocNo = docNoHelper.GetDocNo(Data.IsNew, Data.DocNo, this.Type);
                DateIntervalInfo dateHelper = new DateIntervalInfo(this.AppSession);
                dateHelper.InitializeDates(Data);
                CustomFieldDataService customFieldService = new CustomFieldDataService(this.AppSession);
                Data.CustomFields = customFieldService.SetupCustomFields(Data.CustomFieldTable, this.CustomFieldDefinitions);
            }
            else
            {
                dynamic service = DataServiceHelper.GetService(Type, this.AppSession);
                Data = service.Load(docNo);
                if (Data.IsReadOnly)
                {
                    // Read-only documents stop here, so no history or session state is written for
                    // them.
                    throw new UIException(FenneNix.Resources.ValidationErrors.DocIsReadOnly);
                }
            }
            SessionHelper.SaveRecordHistory(this.AppSession, this.Type, this.Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type) + " - " + this.Data.DocNo);
            // ValueAdjustmentFillBinTargetModel later reads this copy back by DocNo to edit line
            // entries.
            SessionHelper.SaveDocInSessionState(Data);
        }


        /// <summary>
        /// Loads all.
        /// </summary>
        /// <param name="docNo">The document no.</param>
        public void LoadAll(int docNo)
        {
            // True marks a create rather than an edit for the role check.
            CheckRole(docNo == 0);
            this.LoadPropertyUnits(LayoutTypeEnum.Editor);
            this.LoadDisplayContainers();
            this.LoadLookupLists();
            this.LoadData(docNo);
        }


    }


}
