/*
 * Builds the editor for one bin entry, or one lot/serial entry, that belongs to a fill line of a
 * document. The constructor that takes a line and a document keeps both for later saves. The
 * constructor that takes only a type just loads the mobile property units. LoadData either builds
 * a new record from the line by applying company rules, or loads an existing one by id, and then
 * fills the warranty-type lookup. SaveData parses the posted form into a record, sends it to the
 * document or the line to be saved, and stores the saved result in Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FenneNix;
using System.Web.Mvc;

namespace ELVODEX
{
    public class FillBinEditModel : GenericEditorModel<FenneNix.FillBinBase>, IEditModelExtention
    {
        /// <summary>
        /// The document is cast to IDoc only to read its TranType; it is kept as dynamic, so
        /// SaveFillBin and SaveFillLotOrSerial are bound at run time.
        /// </summary>
        public FillBinEditModel(RecordTypeEnum type, FillLineItem line, dynamic doc) : base(type, true)
        {
                _line = line;
                _doc = doc;
                ParentRecordType = ((IDoc)doc).TranType;
            }

            /// <summary>
            /// Sets no line or document, so LoadData with id 0 and SaveData both need the other
            /// constructor.
            /// </summary>
            public FillBinEditModel(RecordTypeEnum type) : base(type, false)
            {
                    LoadPropertyUnits(LayoutTypeEnum.MobileEditor);
            }

        public RecordTypeEnum ParentRecordType
        {
            get;
            set;
        }

        /* add display containers */
        public List<DisplayContainer> DisplayContainers
        {
            get;
            set;
        }

        // added to keep track of the parent id for lot serial editor form
        public int ParentId { get; set; }

        public override void LoadData(int id)
        {
            object dataService = DataServiceHelper.GetService(Type, AppSession);

            // Id 0 means a new record: the service, bound at run time, applies company rules to
            // the stored line, and the record takes the parent document's transaction type.
            if (id == 0)
            {
                dynamic fillLineDataService = dataService;
                Data = fillLineDataService.ApplyCompanyRules(_line);
                Data.TranType = ParentRecordType;
            }
            else
            {
                dynamic fillBinDataService = dataService;

                Data = fillBinDataService.Load(id);
            }

            // Lookups are reloaded on both paths, so a new record and an existing one offer the
            // same warranty choices.
            LoadLookupLists();
        }

        #region Bin Lot Serial Counter
        /// <summary>
        /// After a plain bin save this holds the list count for the document, item and the record's
        /// three Ref values; after a lot/serial save it is set to 2.
        /// </summary>
        public int FillBinsLotsCounter { get; set; }

        #endregion Bin Lot Serial Counter

        public override void LoadPropertyUnits(LayoutTypeEnum layoutType = LayoutTypeEnum.MobileEditor)
        {
            object dataService = DataServiceHelper.GetService(Type, AppSession);
            var customFieldDataService = new CustomFieldDataService(this.AppSession);
            var tablesList = new List<string>();

            // The table name is read from the type's data service at run time; lot/serial editors
            // also add tblItem_LotSer, so custom fields from both tables are loaded.
            tablesList.Add(((dynamic)(dataService)).TableName);

            if ((int)this.Type == (int)(RecordTypeEnum.FillBinLotSer))
            {
                tablesList.Add("tblItem_LotSer");
            }


            this.CustomFieldDefinitions = customFieldDataService.LoadCustomFieldSchema(false, tablesList.ToArray<string>());
            /* the mobile editor always uses the mobile layout, not the EditorForm custom layout */
            this.PropertyUnits = SessionHelper.GetPropertyUnits(this.Type, LayoutTypeEnum.MobileEditor, this.CustomFieldDefinitions, false, false);
        }

        public void LoadAll(int id)
        {
        }

        public void LoadDisplayContainers()
        {
        }

        public LotOrSerialStatusEnum AddEditStatus { get; set; }


        public override int SaveData(FormCollection formCollection)
        {
            // The document gets the current session before any save call that goes through it.
            _doc.AppSession = AppSession;

            dynamic fillBin;
            try
            {
                // Convert.ToInt32 turns a missing Id into 0, which creates a new record below; any
                // other value loads that record.
                int linkID = Convert.ToInt32(formCollection["Id"]);

                FillLineItem line = _line;

                dynamic dataService = DataServiceHelper.GetService(Type, AppSession);

                if ((int)Type == (int)(RecordTypeEnum.FillBin))
                {
                    // load the FillBin if loading from list view or if adding via use 
                    // else create a new record
                    fillBin = linkID == 0 ? new FillBin() : dataService.Load(linkID);

                }
                else
                {
                    fillBin = linkID == 0 ? new DocFillLotOrSerial() : dataService.Load(linkID);
                }
                List<CustomFieldDefinition> customFieldTablesDef = new List<CustomFieldDefinition>();
                /* if we are saving to FillLineLotOrSerial,
                 * we must populate the lot and ser,
                 * therefore we must setup the definitions*/
                if (fillBin is DocFillLotOrSerial)
                {
                    var customFieldDataService = new CustomFieldDataService(this.AppSession);
                    customFieldTablesDef = customFieldDataService.LoadCustomFieldSchema(false, new string[] {
                    "tblItem_LotSer" });
                    ((DocFillLotOrSerial)fillBin).CustomFields = customFieldDataService.SetupCustomFields("tblItem_LotSer", customFieldTablesDef, false);
                }
                // A null exclusion list is passed on as a null array, not an empty one.
                var excludedProperties = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Edit);

                FormParsingHelper.ParseFormsCollection(fillBin, formCollection, customFieldTablesDef);
                /* pass the role's excluded properties through to the save */
                if (line.TrackLotOrSerial == false)
                {
                    // For a FillLine document the line is cast to TransferLineItem and the
                    // document saves it; otherwise the line saves itself against the document.
                    if (_doc.TranType == RecordTypeEnum.FillLine)
                    {
                        fillBin = _doc.SaveFillBin((TransferLineItem)line, fillBin, excludedProperties == null ? null : excludedProperties.ToArray());
                    }
                    else
                    {
                        fillBin = line.SaveFillBin(AppSession, _doc, fillBin, excludedProperties == null ? null : excludedProperties.ToArray());
                    }
                    FillBinsLotsCounter = dataService.GetListCount(_doc.TranType,
                        _doc.DocNo,
                        line.ItemRef.Id,
                        fillBin.Ref1,
                        fillBin.Ref2,
                        fillBin.Ref3);
                }
                else
                {
                    if (_doc.TranType == RecordTypeEnum.FillLine)
                    {
                        fillBin = _doc.SaveFillLotOrSerial((TransferLineItem)line, fillBin);
                    }
                    else
                    {
                        fillBin = line.SaveFillLotOrSerial(AppSession, _doc, fillBin, excludedProperties == null ? null : excludedProperties.ToArray());
                    }
                    FillBinsLotsCounter = 2;
                }
            }
            catch { throw; }
            // Data is replaced by the record the save returned, so its Id is the one the caller
            // receives.
            Data = fillBin;
            return fillBin.Id;
        }

        public override void LoadLookupLists()
        {
            //WarrantyTypes
            var dataService = new WarrantyTypeService(AppSession);

            var filterFields = new List<FilterField>();

            filterFields.Add(new FilterField() { PropertyName = "IsActive", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo });

            // Only warranty types whose IsActive flag is 1 are listed, with the id as the value
            // and the name as the text.
            var lookupItems = from a in dataService.List(filterFields)
                              select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };
            LookupLists.Add("WarrantyTypeRef", lookupItems);
        }

        #region Private Members
        private dynamic _doc;
        private FillLineItem _line;
        #endregion
    }
}
