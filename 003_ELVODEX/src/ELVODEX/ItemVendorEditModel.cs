/*
 * Builds the editor for a record linking an item to a vendor. LoadAll checks the role, with id 0
 * meaning a new record, then loads lookups, property units and a one-column layout, and finally
 * loads the record through ItemVendorService. SaveData builds a fresh ItemVendor from the posted
 * form, leaving out IsDefault, saves it and returns its id. The layout depends on ParentType, so
 * ParentType must be set before LoadAll runs.
 */
using FenneNix;
using ELVODEX;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ELVODEX
{
    public class ItemVendorEditModel : GenericEditorModel<ItemVendor>, IEditModelExtention
    {
        public ItemVendorEditModel() : base(RecordTypeEnum.ItemVendor, true)
        {
        }

        public int ParentId
        {
            get;
            set;
        }

        /// <summary>
        /// ParentType decides which reference field appears in row 1 of the layout.
        /// </summary>
        public RecordTypeEnum ParentType
        {
            get;
            set;
        }

        public List<DisplayContainer> DisplayContainers
        {
            get;
            set;
        }

        public override void LoadData(int id)
        {
            ItemVendorService service = new ItemVendorService(AppSession);
            Data = new ItemVendor();
            Data = service.Load(id);
        }

        public override void LoadLookupLists()
        {
            
        }

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            var container = new PropertiesContainer() { DisplayOrder = 1 };
            container.DisplayUnits = new List<DisplayUnit>();
            // Row 1 shows ItemRef when the parent is a vendor and VendorRef for any other
            // ParentType, including the enum's default value. Exactly one of the two references is
            // ever on the form.
            if(ParentType != RecordTypeEnum.Vendor)
                container.DisplayUnits.Add(new DisplayProperty() {  Column = 1, Row = 1, PropertyName = "VendorRef" });
            else
                container.DisplayUnits.Add(new DisplayProperty() {  Column = 1, Row = 1, PropertyName = "ItemRef"});
            container.DisplayUnits.Add(new DisplayProperty() {  Column = 1, Row = 2, PropertyName = "VendorPartNo" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 3, PropertyName = "Cost" });
            container.DisplayUnits.Add(new DisplayProperty() {  Column = 1, Row = 4, PropertyName = "VendorUPC" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 5, PropertyName = "MinOrder" });
            container.DisplayUnits.Add(new DisplayProperty() {  Column = 1, Row = 6, PropertyName = "OrderIncrement" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 7, PropertyName = "Leadtime" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 8, PropertyName = "IsDefault" });
          
            DisplayContainers.Add(container);
        }

        public override int SaveData(FormCollection formCollection)
        {
            dynamic service = null;
            Data = new ItemVendor();
            service = new ItemVendorService(AppSession);
            // IsDefault is in the layout but excluded from parsing, so a posted IsDefault value is
            // not copied onto Data before Save.
            var exclude = new[] { "IsDefault" };
            FormParsingHelper.ParseFormsCollection(Data, formCollection, null, exclude);
            // Data is replaced by the instance Save returns, so the returned Id is the one that
            // instance holds.
            Data = service.Save(Data);
            return Data.Id;
        }

        public void LoadAll(int id)
        {
            // CheckRole gets true for a new record (id 0) and false for an existing one.
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            LoadData(id);
        }
    }
}
