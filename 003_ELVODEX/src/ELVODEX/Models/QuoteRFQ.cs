/*
 * Editor model for a quote RFQ record. It loads the record with its line items, builds a fixed
 * two-panel layout, and fills lookup lists with document statuses and with the vendors allowed for
 * the parent record. LoadAll runs the loading steps in order and adds the vendor list last, so
 * ParentId and ParentType must be set (through the two-argument constructor or the setters) before
 * it runs. Saving goes through SaveAll, which reads the line items as JSON from the posted form
 * and passes them with the header values to a batch save service; SaveData is not usable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FenneNix;
using System.Web.Mvc;


namespace ELVODEX
{
    public class QuoteRFQEditModel : GenericEditorModel<QuoteRFQ>, IEditModelExtention
    {
        /// <summary>
        /// The parent id and type stored here scope the vendor lookup in GetApplicableVendors and
        /// are passed to the batch save in SaveAll.
        /// </summary>
        public QuoteRFQEditModel(int parentId, RecordTypeEnum parentType) : base(RecordTypeEnum.QuoteRFQ, true)
        {
            this.ParentId = parentId;
            this.ParentType = parentType;
        }

        public QuoteRFQEditModel() : base(RecordTypeEnum.QuoteRFQ, true) { }

        public override void LoadData(int id)
        {
            QuoteRFQService svc = new QuoteRFQService(AppSession);

            // Id 0 means a new record: Data becomes an empty QuoteRFQ with custom fields set up
            // from the definitions, and the method returns before Items is assigned.
            if (id == 0)
            {
                Data = new QuoteRFQ();
                CustomFieldDataService cfService = new CustomFieldDataService(AppSession);
                Data.CustomFields = cfService.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions);
                return;
            }
            // For an existing record the service loads the header with its line items, and Items
            // gets those lines as a list; Cast throws if any line is not a QuoteRFQItem.
            this.Data = svc.LoadAll(id);
            this.Items = this.Data.LineItems.Cast<QuoteRFQItem>().ToList();
        }

        /// <summary>
        /// Not supported; use SaveAll instead
        /// </summary>
        /// <param name="formCollection"></param>
        /// <returns></returns>
        public override int SaveData(FormCollection formCollection)
        {
            throw new NotImplementedException("Use SaveAll");
        }

        public List<QuoteRFQItem> Items { get; set; }

        public FenneNix.RecordTypeEnum ParentType { get; set; }

        public String ItemsListHTML { get; set; }

        public int ParentId { get; set; }

        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// Builds two fixed containers: DocNo alone in the first, then VendorRef in column 1 and
        /// StatusRef in column 2 of row 1 in the second.
        /// </summary>
        public void LoadDisplayContainers()
        {
            this.DisplayContainers = new List<DisplayContainer>();
            var displayContainer = new PropertiesContainer()
            {
                DisplayOrder = 1
            };
            displayContainer.DisplayUnits = new List<DisplayUnit> {
                new DisplayProperty() { Column = 1, Row=1, PropertyName="DocNo", Link = new LinkInfo()}
            };
            this.DisplayContainers.Add(displayContainer);
            displayContainer = new PropertiesContainer()
            {
                DisplayOrder = 2
            };

            displayContainer.DisplayUnits = new List<DisplayUnit> {
                new DisplayProperty() { Column = 1, Row=1, PropertyName="VendorRef", Link = new LinkInfo()},
                new DisplayProperty() { Column = 2, Row=1, PropertyName="StatusRef", Link = new LinkInfo()}
            };
            this.DisplayContainers.Add(displayContainer);
        }

        public void LoadAll(int id)
        {
            this.LoadPropertyUnits(LayoutTypeEnum.Editor);
            this.LoadDisplayContainers();
            this.LoadLookupLists();
            this.LoadData(id);
            // Pull in the allowed Vendors
            var vendors = GetApplicableVendors();
            // The vendor list goes in after LoadLookupLists, because it depends on ParentId and
            // ParentType rather than on the record type.
            this.LookupLists.Add("VendorRef", vendors);

            GetTemplates();
        }

        public IEnumerable<SelectListItem> GetApplicableVendors()
        {
            // The service call runs here, but the mapping of each vendor to a list item (Id as
            // value, Name as text) runs only when the result is enumerated.
            var vendors = from vv in new QuoteRFQService(AppSession).GetApplicableVendors(ParentId, ParentType) select new SelectListItem() { Value = vv.Id.ToString(), Text = vv.Name };
            return vendors;
        }

        private void GetTemplates()
        {
            FormTemplateService formSvc = new FormTemplateService(AppSession);
            List<FilterField> ff = new List<FilterField>()
            { new FilterField() { IsHidden = true, FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray="1"},
              new FilterField() { IsHidden = true, PropertyName = "RecordType", FilterValueArray=((int)this.Type).ToString()},
         };
        }

        /// <summary>
        /// Used to get default list items if all items haven't been created yet.
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="docno"></param>
        /// <param name="tranType"></param>
        public void GetListItems(int vendorId, int docno, RecordTypeEnum tranType)
        {
            QuoteRFQItemService svc = new QuoteRFQItemService(this.AppSession);
            // The arguments go to the service in a different order from this method's parameters:
            // document number, transaction type, then vendor id.
            this.Items = svc.GetItemsList(docno, tranType, vendorId);
        }

        public void GetListItems(int poid)
        {
            QuoteRFQItemService svc = new QuoteRFQItemService(this.AppSession);
            this.Items = svc.GetItemsList(poid);
        }

        /// <summary>
        /// The updated save procedure: calls the service layer to save
        /// </summary>
        public QuoteRFQ SaveAll(FormCollection collection)
        {
            // The ListItems form field holds the line items as a JSON array.
            var itemText = collection["ListItems"];
            var itemsOnForm = FenneNix.JsonHelper.ToObject<List<QuoteRFQItem>>(itemText);
            QuoteRFQItemService svc = new QuoteRFQItemService(AppSession);
            // Convert.ToInt32 turns a missing field (null) into 0 and throws FormatException on
            // non-numeric text, so an absent VendorRef, DocNo or StatusRef is sent as 0.
            return svc.SaveBatch(this.ParentId, this.ParentType, Convert.ToInt32(collection["VendorRef"]), Convert.ToInt32(collection["DocNo"]),
                                         Convert.ToInt32(collection["StatusRef"]), itemsOnForm);
        }

        public override void LoadLookupLists()
        {
            List<FilterField> ff = new List<FilterField>();
            var pRT = (int)RecordTypeEnum.QuoteRFQ;
            // Restricts statuses to those whose RecordType matches the integer value of
            // RecordTypeEnum.QuoteRFQ.
            ff.Add(new FilterField() { FilterValueArray = pRT.ToString(), PropertyName = "RecordType" });
            var docstatuses = new DocStatusService(AppSession).List(ff).Select(s => new SelectListItem() { Value = s.Id.ToString(), Text = s.Name });
            this.LookupLists.Add("StatusRef", docstatuses);

        }
    }
}
