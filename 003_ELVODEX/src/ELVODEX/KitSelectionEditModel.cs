/*
 * Edits one selection within a kit component; ParentId is an alias for KitComponentId. LoadAll
 * checks rights, then loads property units, a fixed one-column layout and the record. SaveData
 * parses the form into a new KitSelection and refuses an item already used on the same kit
 * component. For a new selection with a BOM link, it clears the link when the kit is Inventory and
 * refuses any other kit type, then saves.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class KitSelectionEditModel : GenericEditorModel<KitSelection>, IEditModelExtention
    {
        public KitSelectionEditModel() : base(RecordTypeEnum.KitSelection, true)
        {
        }

        public int KitComponentId
        {
            get;
            set;
        }

        public List<DisplayContainer> DisplayContainers
        {
            get;
            set;
        }

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            var container = new PropertiesContainer() { DisplayOrder = 1 };
            container.DisplayUnits = new List<DisplayUnit>();
            // The rows run 1, 3, 4 and onward, so row 2 is left empty between ItemRef and
            // PricePer.
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "ItemRef" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 3, PropertyName = "PricePer" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 4, PropertyName = "QuantityPer" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 5, PropertyName = "IsOneTime" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 6, PropertyName = "IsActive" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 7, PropertyName = "IsDefault" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 8, PropertyName = "IsOptional" });
            DisplayContainers.Add(container);
        }

        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            LoadData(id);
        }

        public override int SaveData(FormCollection formCollection)
        {
            // The posted Id is captured before parsing. It is passed to the duplicate check and
            // limits the BOM handling below to new records (id 0).
            var id = Convert.ToInt32(formCollection["Id"]);
            Data = new KitSelection();

            FormParsingHelper.ParseFormsCollection(Data, formCollection, null, null);

            var service = new KitSelectionService(AppSession);
            // Looks up a selection with the same kit component and item, also passing the current
            // id. Any result with Id above 0 counts as a duplicate and stops the save with the
            // DuplicateItem message. Parsing must fill KitComponentRef and ItemRef, because their
            // Ids are read here.
            var select = service.Load(Data.KitComponentRef.Id, Data.ItemRef.Id, id);
            if (select.Id > 0)
                throw new Exception(Resources.UIMsgs.DuplicateItem);

            // For a new selection posted with a non-zero BOMComponentId, an Inventory kit keeps
            // the selection but drops the BOM link, and any other kit type raises
            // InvalidOperationException. Example: BOMComponentId 12 on an Inventory kit is saved
            // with BOMComponentId null.
            if (Data.BOMComponentId.HasValue && Data.BOMComponentId != 0 && id == 0)
            {
                var kit = new KitComponentService(AppSession).Load(Data.KitComponentRef.Id);
                switch(kit.Type)
                {
                    case KitCompTypeEnum.Inventory:
                        {
                            Data.BOMComponentId = null;
                        }
                        break;
                    default:
                        throw new InvalidOperationException();
               }
            }
            service.ShareConnection(null);
            Data = service.Save(Data);
            return Data.Id;
        }

        /// <summary>
        /// ParentId reads and writes KitComponentId, so code that sets the shared parent id is
        /// setting the kit component this selection belongs to.
        /// </summary>
        public int ParentId
        {
            get
            {
                return KitComponentId;
            }
            set
            {
                KitComponentId = value;
            }
        }
    }
}
