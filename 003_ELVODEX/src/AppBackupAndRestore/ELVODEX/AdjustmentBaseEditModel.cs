/*
 * Backs the editor for an Adjustment record. LoadAll runs a role check, loads property units, the
 * record, its layout containers and lookup lists, then checks the session location filter, in that
 * order because the containers are built from PropertyUnits and Data. LoadData either starts a new
 * record with a generated doc number and initial dates, or loads an existing one and refuses it if
 * it came from a count or is read-only. SaveData reloads the record by the posted Id, applies form
 * and custom-field values, saves it and returns its doc number.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    public class AdjustmentBaseEditModel : GenericEditorModel<Adjustment>, IEditModelExtention
    {
        public AdjustmentBaseEditModel(RecordTypeEnum type)
            : base(type, false)
        {
            this.MenuId = MenuConst.ADJUSTMENT_EDIT;
        }

        public List<DisplayContainer> DisplayContainers { get; set; }

        #region IEditModelExtention methods

        /// <summary>
        /// Reads as 0 whatever is assigned, since the setter discards the value.
        /// </summary>
        public int ParentId { get { return 0; } set { } }
        #endregion

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();

            LayoutEditorModel layoutEditorModel = new LayoutEditorModel();
            // Replaces the empty list just assigned; it reads PropertyUnits and Data, so
            // LoadPropertyUnits and LoadData must already have run.
            DisplayContainers = layoutEditorModel.GetDisplayContainer(Type, 
                                                                      LayoutTypeEnum.Editor, 
                                                                      PropertyUnits, 
                                                                      Data);

            LayoutEditor layoutEditor = new LayoutEditor(DisplayContainers);

            // DocNo is shown but not editable, matching SaveData, which strips DocNo from the
            // posted form.
            layoutEditor.ToggleDisableDisplayUnit("DocNo", true);
        }

        public override void LoadLookupLists()
        {
            List<FilterField> globalAccountFilters = new List<FilterField>();
            // Account choices are limited to active accounts whose AccountType is not
            // "NonPosting".
            globalAccountFilters.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            globalAccountFilters.Add(new FilterField { FilterValueArray = "NonPosting", PropertyName = "AccountType", Operator = FilterOpEnum.ncNotEqualTo });
            var accountTypeService = new AccountTypeService(AppSession);
            // Maps account type id to its name so each account's text can carry its type, e.g.
            // "Cash" with a type mapped to "Bank" shows as "Cash [Bank]", and shows as plain
            // "Cash" when its type id has no entry.
            var accountTypes = accountTypeService.List().ToDictionary(i => i.NCAccountTypeID, i => i.AccountType);
            dynamic accountService = new AccountService(AppSession);
            // Ordering is by the AccountType id, not by the type name shown in brackets.
            dynamic accountsList = from a in ((List<Account>)accountService.List((dynamic)globalAccountFilters)).OrderBy(a => a.AccountType)
                                   select new SelectListItem
                                   {
                                       Value = a.Id.ToString(),
                                       Text = a.FullName + (accountTypes.ContainsKey(a.AccountType) ? " [" + accountTypes[a.AccountType] + "]" : "")
                                   };


            LookupLists.Add("AccountRef", accountsList);

            // remove globabl filters so we do not filter the class lookup list
            globalAccountFilters.RemoveAll(f => f.PropertyName != "IsActive");

            // The same dynamic variables are reused for other service and entity types, so the
            // List call and the casts are resolved only at run time.
            accountService = new ClassService(AppSession);
            accountsList = from a in ((List<Class>)accountService.List((dynamic)globalAccountFilters))
                           select new SelectListItem
                           {
                               Value = a.Id.ToString(),
                               Text = a.FullName
                           };
            LookupLists.Add("ClassRef", accountsList);

            accountService = new LocationService(AppSession);
            accountsList = from a in ((List<Location>)accountService.List((dynamic)globalAccountFilters))
                           select new SelectListItem
                           {
                               Value = a.Id.ToString(),
                               Text = a.Name
                           };
            LookupLists.Add("LocationRef", accountsList);
        }

        #region editor control methods

        public override int SaveData(FormCollection formCollection)
        {
            // The posted Id, not DocNo, identifies the record; DocNo is removed so form parsing
            // cannot overwrite it.
            int docNo = Convert.ToInt32(formCollection["Id"]);

            formCollection.Remove("DocNo");

            var service = new AdjustmentService(AppSession);

            Data = service.Load(docNo);
            // A loaded record carrying DocNo 0 is treated as new, and DocNo is then set to the
            // posted number, e.g. a posted Id of 57 gives IsNew true and DocNo 57.
            Data.IsNew = Data.DocNo == 0;
            Data.DocNo = docNo;

            // The schema fills CustomFieldDefinitions, which SetupCustomFields and the form parser
            // below both need.
            this.GetCustomFieldSchema();
            var customFieldService = new CustomFieldDataService(AppSession);
            Data.CustomFields = customFieldService.SetupCustomFields(Data.CustomFieldTable, this.CustomFieldDefinitions, false);
            //copy up for virtuals to see
            Data.AppSession = AppSession;

            // Runs after the custom fields are set up, so posted values can be applied to them as
            // well as to the standard properties.
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

            service.ShareConnection(null);
            service.Save(Data);

            SessionHelper.SaveRecordHistory(this.AppSession, 
                                                 this.Type, 
                                                 this.Data.DocNo, 
                                                 String.Format("{0} - {1}", 
                                                               EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type), 
                                                                                          this.Data.DocNo));

            return Data.DocNo;
        }

        public override void LoadData(int docNo)
        {
            Data = new Adjustment();
            // A docNo of 0 means a new record rather than a lookup.
            if (docNo == 0)
            {
                Data.IsNew = true;
                DocNoHelper docNoHelper = new DocNoHelper(AppSession);
                // The number comes from DocNoHelper, given IsNew true and the current DocNo of 0.
                Data.DocNo = docNoHelper.GetDocNo(Data.IsNew, Data.DocNo, Type);
                DateIntervalInfo intervals = new DateIntervalInfo(AppSession);
                intervals.InitializeDates(Data);

                var customFieldService = new CustomFieldDataService(AppSession);
                Data.CustomFields = customFieldService.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            }
            else
            {
                AdjustmentService service = new AdjustmentService(AppSession);
                Data = service.LoadAll(docNo, true); // as its page loads it: the doc kept in session is the one its line links read
                // CountDocNo may be null; only a non-null, non-zero value marks an adjustment
                // created from a count, which cannot be edited here.
                if (Data.CountDocNo != null && Data.CountDocNo != 0)
                {
                    throw new FenneNix.UIException(FenneNix.Resources.ValidationErrors.CannotEditAdjustmentFromCount);
                }

                if (Data.IsReadOnly)
                {
                    throw new UIException(FenneNix.Resources.ValidationErrors.DocIsReadOnly);
                }
            }
            // Both the new and existing paths record history and store the document in session
            // state.
            SessionHelper.SaveRecordHistory(base.AppSession, 
                                                 base.Type, 
                                                 this.Data.DocNo, 
                                                 String.Format("{0} - {1}", 
                                                               EnumHelper<RecordTypeEnum>.GetDisplayValue(base.Type), 
                                                                                          this.Data.DocNo));
            SessionHelper.SaveDocInSessionState(Data);
        }

        public void LoadAll(int docNo)
        {
            // The role check is told whether this is a new record.
            CheckRole(docNo == 0);
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            this.LoadData(docNo);
            this.LoadDisplayContainers();
            this.LoadLookupLists();
            // With no LocationRef the location filter is checked with 0.
            int locationId = 0;
            if (this.Data.LocationRef != null)
            {
                locationId = this.Data.LocationRef.Id;
            }
            SessionHelper.CheckLocationFilter(AppSession, locationId);
        }

        #endregion
    }
}
