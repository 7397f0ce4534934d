/*
 * Builds the editor for a count document: it loads an existing count or creates a new one, lays
 * out its fields, fills the dropdown lists and saves the posted form back. LoadAll fixes the order
 * of these steps: the role check, then LoadData so that Data exists, then property units, then
 * display containers that read Data.IsNew, then lookup lists, and finally a location filter check
 * against the count's location. SaveData does not reuse the loaded record; it builds a fresh Count
 * from the form. Both loading and saving add the document to the session's record history.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FenneNix;
using FenneNix.Resources;

namespace ELVODEX
{
    public class CountEditModel : GenericEditorModel<Count>, IEditModelExtention
    {
        public CountEditModel(RecordTypeEnum type) : base(type, false) {
            this.MenuId=MenuConst.COUNT_EDIT;
        }

        public List<DisplayContainer> DisplayContainers { get; set; }
        /// <summary>
        /// Always reads 0, and any value assigned to it is discarded.
        /// </summary>
        public int ParentId { get { return 0; } set { } }

        public void LoadDisplayContainers()
        {
            this.DisplayContainers = new List<DisplayContainer>();

            LayoutEditorModel layoutEditorModel=new LayoutEditorModel();

            // Replaces the empty list above with the layout built from the record type, the
            // property units and the current data, so LoadPropertyUnits and LoadData must already
            // have run.
            this.DisplayContainers=layoutEditorModel.GetDisplayContainer(this.Type, LayoutTypeEnum.Editor, this.PropertyUnits, this.Data);

            LayoutEditor layoutEditor=new LayoutEditor(this.DisplayContainers);

            // The document number can never be edited in this form.
            layoutEditor.ToggleDisableDisplayUnit(Count.PropertyMetaData.DocNo.PropertyName, true);

            // Date and location stay editable only while the count is new; once IsNew is false
            // both are disabled.
            layoutEditor.ToggleDisableDisplayUnit(Count.PropertyMetaData.Date.PropertyName, !this.Data.IsNew);
            layoutEditor.ToggleDisableDisplayUnit(Count.PropertyMetaData.LocationRef.PropertyName, !this.Data.IsNew);
        }

        /// <summary>
        /// One filter requiring IsActive to equal 1 is built with Account's property name and then
        /// passed to the account, class and location lists alike.
        /// </summary>
        public override void LoadLookupLists() {
            // Accounts

            List<FilterField> accountFilter=new List<FilterField>() {
                new FilterField() {
                    FilterValueArray="1",
                    PropertyName=Account.PropertyMetaData.IsActive.PropertyName,
                    Operator=FilterOpEnum.ncEqualTo,
                    FieldType=DataTypeEnum.ncYesNo
                }
            };

            AccountTypeService accountTypeService =new AccountTypeService(this.AppSession);
            // Maps each account type id to its display name; ToDictionary throws if two types
            // share an id.
            Dictionary<string, string> accountTypes=accountTypeService.List().ToDictionary(i => i.NCAccountTypeID, i => i.AccountType);

            AccountService accountService=new AccountService(this.AppSession);
            // Accounts are sorted by type code, and their text shows the type's name in brackets,
            // e.g. "Cash" with a type mapped to "Bank" becomes "Cash [Bank]"; a type that is not
            // in the map leaves just the name.
            var accounts=from a in accountService.List(accountFilter)
                         orderby a.AccountType
                         select new System.Web.Mvc.SelectListItem() { 
                             Value=a.Id.ToString(), 
                             Text=a.FullName + (accountTypes.ContainsKey(a.AccountType) ? " [" + accountTypes[a.AccountType] + "]" : "")
                         };

            this.LookupLists.Add(Count.PropertyMetaData.AccountRef.PropertyName, accounts);


            // Classes
            ClassService classService=new ClassService(this.AppSession);

            var classes=from c in classService.List(accountFilter)
                        select new System.Web.Mvc.SelectListItem() { Value=c.Id.ToString(), Text=c.FullName };

            this.LookupLists.Add(Count.PropertyMetaData.ClassRef.PropertyName, classes);


            // Locations
            LocationService locationService=new LocationService(this.AppSession);

            var locations=from l in locationService.List(accountFilter)
                          select new System.Web.Mvc.SelectListItem() { Value=l.Id.ToString(), Text=l.Name };
            this.LookupLists.Add(Count.PropertyMetaData.LocationRef.PropertyName, locations);
        }

        public override int SaveData(System.Web.Mvc.FormCollection formCollection)
        {
            // The document number is read from the "Id" field, and the DocNo field is removed so
            // that parsing cannot overwrite it; a missing Id gives 0 and non-numeric text throws.
            int docNo=Convert.ToInt32(formCollection["Id"]);
            formCollection.Remove(Count.PropertyMetaData.DocNo.PropertyName);

            CountService countService=new CountService(this.AppSession);
            DocNoHelper docNoHelper=new DocNoHelper(this.AppSession);

            this.Data=new Count();
            this.Data.DocNo=docNo;
            // Whether the record is new is decided by DocNoHelper from the number, not taken from
            // the form.
            this.Data.IsNew=docNoHelper.IsNew(this.Data);

            FormParsingHelper.ParseFormsCollection(this.Data, formCollection, this.CustomFieldDefinitions);

            // The status is updated before the save so that the stored record carries it.
            countService.UpdateStatus(this.Data);

            countService.Save(this.Data);

            SessionHelper.SaveRecordHistory(this.AppSession, this.Type, this.Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type) + " - " + this.Data.DocNo);

            return this.Data.DocNo;
        }

        public override void LoadData(int docNo) {
            this.Data=new Count();
            // A docNo of 0 starts a new count.
            if (docNo == 0)
            {
                this.Data.IsNew=true;

                DocNoHelper docNoHelper=new DocNoHelper(this.AppSession);

                // Gives the new record its document number.
                this.Data.DocNo=docNoHelper.GetDocNo(this.Data.IsNew, this.Data.DocNo, this.Type);

                DateIntervalInfo dateIntervalInfo=new DateIntervalInfo(this.AppSession);
                dateIntervalInfo.InitializeDates(this.Data);

                // Custom Fields
                CustomFieldDataService customFieldDataService=new CustomFieldDataService(this.AppSession);
                // Builds the custom field values from CustomFieldDefinitions, which must already
                // be loaded.
                this.Data.CustomFields=customFieldDataService.SetupCustomFields(this.Data.CustomFieldTable, this.CustomFieldDefinitions);
            }
            else {
                // An existing count is loaded through the service for this record type; the call
                // is dynamic, so Load is resolved at runtime.
                dynamic service=DataServiceHelper.GetService(this.Type, this.AppSession);
                this.Data=service.Load(docNo);

                // A read-only document is refused here, before it reaches history or session
                // state.
                if (this.Data.IsReadOnly)
                    throw new UIException(ValidationErrors.DocIsReadOnly);
            }

            SessionHelper.SaveRecordHistory(this.AppSession, this.Type, this.Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type) + " - " + this.Data.DocNo);

            // Keeps the loaded document in session state.
            SessionHelper.SaveDocInSessionState(this.Data);
        }

        public void LoadAll(int docNo)
        {
            this.CheckRole(docNo==0);
            this.LoadData(docNo);
            this.LoadPropertyUnits(LayoutTypeEnum.Editor);
            this.LoadDisplayContainers();
            this.LoadLookupLists();

            // Stays 0 when the count has no location.
            int locationRefId=0;
            if(this.Data.LocationRef!=null)
                locationRefId=this.Data.LocationRef.Id;

            SessionHelper.CheckLocationFilter(this.AppSession, locationRefId);
        }
    }
}
