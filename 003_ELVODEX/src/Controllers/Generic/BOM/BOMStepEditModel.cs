/*
 * Editor model for a BOM step. It builds lookup lists of active steps and units of measure, lays
 * out one single-column property container, loads the record, and for a new record (id 0)
 * preselects a preferred unit of measure. LoadAll fixes the call order. SaveData builds a fresh
 * BOMStep from the posted form, ties it to ParentId, refuses a missing unit and returns the saved
 * id.
 */
using FenneNix;
using System.Linq;
using Resources;
using System.Web.Mvc;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ELVODEX
{
    public class BOMStepEditModel : GenericEditorModel<BOMStep>, IEditModelExtention
    {
        public BOMStepEditModel() : base(RecordTypeEnum.BOMStep, true) { }
        public int ParentId { get; set; }
        public List<DisplayContainer> DisplayContainers { get; set; }

        public override void LoadLookupLists()
        {
            var stepFilters = new List<FilterField>
            {
                // filter on active and isdatetime
                new FilterField
                {
                    FilterValueArray = "1",
                    PropertyName = "IsActive",
                    Operator = FilterOpEnum.ncEqualTo,
                    FieldType = DataTypeEnum.ncYesNo
                }
            };

            var items = new StepService(AppSession).List(stepFilters).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            LookupLists.Add("StepRef", items);
            // LoadUomRefList appends to this same stepFilters list, so the unit list is filtered
            // on IsActive plus the hidden UOMIsDateTime filter.
            LoadUomRefList(stepFilters);
        }

        void LoadUomRefList(List<FilterField> filters)
        {
            var service = new UomService(AppSession);
            // This mutates the caller's list rather than a copy, so any list passed in gains this
            // filter after the call.
            filters.Add(new FilterField
            {
                IsHidden = true,
                FilterValueArray = "0",
                FieldName = "UOMIsDateTime",
                Operator = FilterOpEnum.ncNotEqualTo,
                FieldType = DataTypeEnum.ncInt
            });

            var items = service.List(filters).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name});
            LookupLists.Add("UomRef", items);
        }

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            var container = new PropertiesContainer
            {
                DisplayOrder = 1,
                DisplayUnits = new List<DisplayUnit>
                {
                    // column 1
                    new DisplayProperty {Column = 1, Row = 1, PropertyName = "StepRef"},
                    new DisplayProperty {Column = 1, Row = 2, PropertyName = "TimeToComplete"},
                    new DisplayProperty {Column = 1, Row = 3, PropertyName = "UomRef"},
                    new DisplayProperty {Column = 1, Row = 4, PropertyName = "IsActive"}

                }
            };
            DisplayContainers.Add(container);
        }

        // Used for existing items
        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            LoadData(id);
            // This must run after LoadData, because it writes into Data.UomRef and would otherwise
            // be overwritten by the loaded record.
            CheckPrimaryUOM(id);
        }

        // For use with new BOMSteps
        public void CheckPrimaryUOM(int id)
        {
            if (id == 0)
            {
                // The preferred unit id is read from session preferences, with the third argument
                // passed along as given.
                var primaryUomId = SessionHelper.GetPrefValue("BOMPrimaryUOMId", typeof(int), 18);
                // If UOM lookuplist not there before, reload it with just active uoms
                if (!LookupLists.ContainsKey("UomRef"))
                {
                    var uomFilters = new List<FilterField>
                    {
                        new FilterField
                        {
                            PropertyName = "IsActive",
                            FilterValueArray = "1",
                            Operator = FilterOpEnum.ncEqualTo,
                            FieldType = DataTypeEnum.ncYesNo,
                            IsHidden = true,
                        }
                    };
                    LoadUomRefList(uomFilters);
                }
                
                // Matching is done on the string form of the id. If the preferred id is not among
                // the listed units, Data.UomRef keeps whatever LoadData set.
                SelectListItem uomRef = LookupLists["UomRef"].Where(i => i.Value.Equals(primaryUomId.ToString())).FirstOrDefault();
                if (uomRef != null)
                {
                    // The reference is rebuilt from the lookup item, so both its Id and its
                    // display Name come from the list.
                    Data.UomRef = new EntityRef { Id = Convert.ToInt32(uomRef.Value), Name = uomRef.Text };
                }
            }            
        }

        public override int SaveData(FormCollection formCollection)
        {
            var id = Convert.ToInt32(formCollection["Id"]);

            Data = new BOMStep();
            var service = new BOMStepService(AppSession);


            // Only IsActive is forced to false before parsing. An unchecked IsActive box, which
            // posts nothing, therefore saves as false.
            FormParsingHelper.ParseFormsCollection(Data, formCollection, null, new[] { "IsActive" });
            // ParentId has to be set on the model before SaveData is called, since it becomes the
            // step's BOM link.
            Data.BOMId = ParentId;
            // The parser sets an EntityRef to null for an empty or "0" value, so a step posted
            // without a unit throws here before anything is saved.
            if (Data.UomRef == null || Data.UomRef.Id == 0)
            {
                throw new Exception(UIMsgs.GenericError);
            }

            // Data is replaced with the record returned by the service, and its Id is the value
            // returned to the caller.
            Data = service.Save(Data);
            return Data.Id;
        }
    }
}
