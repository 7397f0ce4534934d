/*
 * Prepares the read-only detail page for an item whose concrete kind is given to the constructor.
 * The constructor maps that kind to a specific RecordTypeEnum in Type. LoadData uses Type to
 * create the matching item class, then either sets up blank custom fields for id 0 or loads the
 * stored record. LoadDisplayContainers builds the details layout, then removes fields and hides
 * tabs that do not apply to the item kind or to style-group items. LoadAll runs these steps in
 * order, with PrepareModel between, and lists active label templates for items.
 */
using FenneNix;
using FenneNix.Resources;

namespace ELVODEX
{
    public class ItemDisplayModel : NCDisplayModel<Item>
    {
        private ItemTypeEnum _itemType;
        /// <summary>
        /// The base is given the generic Item type, and SetRecordType then narrows Type to the
        /// specific kind. The four notifications are stored under their titles alongside their
        /// texts.
        /// </summary>
        public ItemDisplayModel(ItemTypeEnum itemType) : base(RecordTypeEnum.Item)
        {
            _itemType = itemType;
            MenuId = MenuConst.ITEM_DETAIL;
            SetRecordType();
            Messages.Add(new Notification { Title = "DoYouWantToDisassociateStyleMatrixItem", Message = Resources.UIMsgs.DoYouWantToDisassociateStyleMatrixItem });
            Messages.Add(new Notification { Title = "AttemptToAssociateSytleItemFailed", Message = ValidationErrors.AttemptToAssociateSytleItemFailed });
            Messages.Add(new Notification { Title = "StyleItemAttributeMissing", Message = ValidationErrors.StyleItemAttributeMissing });
            Messages.Add(new Notification { Title = "AssociatedItemRefMissingFromStyle", Message = ValidationErrors.AssociatedItemRefMissingFromStyle });
        }

        /// <summary>
        /// Maps each of seven kinds to its record type, for example NonInventoryPart to NonPartItem
        /// and Part to PartItem. Any other value matches no case and leaves Type unchanged.
        /// </summary>
        private void SetRecordType()
        {
            switch (_itemType)
            {
                case ItemTypeEnum.Part:
                    Type = RecordTypeEnum.PartItem;
                    break;
                case ItemTypeEnum.Service:
                    Type = RecordTypeEnum.ServiceItem;
                    break;
                case ItemTypeEnum.Job:
                    Type = RecordTypeEnum.JobItem;
                    break;
                case ItemTypeEnum.NonInventoryPart:
                    Type = RecordTypeEnum.NonPartItem;
                    break;
                case ItemTypeEnum.Kit:
                    Type = RecordTypeEnum.KitItem;
                    break;
                case ItemTypeEnum.OtherCharge:
                    Type = RecordTypeEnum.OtherChargeItem;
                    break;
                case ItemTypeEnum.Assembly:
                    Type = RecordTypeEnum.AssemblyItem;
                    break;

            }
        }

        public override void LoadData(int id)
        {
            RecordTypeEnum type = Type;
            // Creates an instance of the class that DataServiceHelper returns for Type. The switch
            // below casts it to the matching item class, and any type not listed leaves Data
            // unassigned.
            var x = System.Activator.CreateInstance(DataServiceHelper.GetType(Type));
            switch (type)
            {
                case RecordTypeEnum.PartItem:
                    Data = ((PartItem)x);
                    break;
                case RecordTypeEnum.ServiceItem:
                    Data = ((ServiceItem)x);
                    break;
                case RecordTypeEnum.JobItem:
                    Data = ((JobItem)x);
                    break;
                case RecordTypeEnum.KitItem:
                    Data = ((KitItem)x);
                    break;
                case RecordTypeEnum.AssemblyItem:
                    Data = ((AssemblyItem)x);
                    break;
                case RecordTypeEnum.OtherChargeItem:
                    Data = ((OtherChargeItem)x);
                    break;
                case RecordTypeEnum.NonPartItem:
                    Data = ((NonPartItem)x);
                    break;
                default:
                    break;
            }
            // The session is set on the item before Load because the item loads itself.
            Data.AppSession = AppSession;
            // A new record gets custom fields built from its CustomFieldTable and
            // CustomFieldDefinitions, without reading stored data.
            if (id == 0)
            {
                var customFieldService = new CustomFieldDataService(AppSession);
                Data.CustomFields = customFieldService.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);                
            }
            else
            {
                Data.Load(id);
            }
            // Set after both branches, so a new record shows Id 0.
            Data.Id = id;
            // History is saved under the generic Item type rather than the narrowed Type. The
            // title is the menu title, then " - ", then the item's Name.
            SessionHelper.SaveRecordHistory(AppSession, RecordTypeEnum.Item, id, Data.FullName);
            PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession) + " - " + Data.Name;
        }

        public void LoadDisplayContainers()
        {
            // Builds the details layout for the role record type of Type from PropertyUnits and
            // Data, passing the item kind in ItemStruct. Data must already be loaded, because it
            // is read here and in the checks below.
            DisplayContainers = new LayoutEditorModel().GetDisplayContainer(DataServiceHelper.GetRecordTypeEnumForRole(Type), LayoutTypeEnum.Details, PropertyUnits, Data, false, false, false, new ItemStruct { _itemType = _itemType });

            var layOutEditor = new LayoutEditor(DisplayContainers);
            // Kits lose price, cost, account, tax code and class fields.
            if (_itemType == ItemTypeEnum.Kit)
            {
                layOutEditor.RemoveDisplayUnit("Price");
                layOutEditor.RemoveDisplayUnit("StdCost");
                layOutEditor.RemoveDisplayUnit("ExpenseAccountRef");
                layOutEditor.RemoveDisplayUnit("IncomeAccountRef");
                layOutEditor.RemoveDisplayUnit("SalesTaxCodeRef");
                layOutEditor.RemoveDisplayUnit("ExpenseAccountRef");
                layOutEditor.RemoveDisplayUnit("ClassRef");
            }
            // The stats widget is dropped for kits and for items in the style item group.
            // Data.ItemGroupRef is read here, so it must not be null.
            if(_itemType == ItemTypeEnum.Kit || Data.ItemGroupRef.Id == SystemConsts.StyleItemGroupId)
                layOutEditor.RemoveDisplayUnit(typeof(DisplayWidgetItemStats));

            // The inventory tab is kept only for kinds that ConversionsHelper reports as
            // quantity-tracked.
            if (!ConversionsHelper.IsTrackQuantityType(_itemType))
                layOutEditor.HideTab("ItemInventory");

            if(_itemType == ItemTypeEnum.Kit)
            {
                layOutEditor.HideTab("ItemOnOrderDetail");
                layOutEditor.HideTab("ItemRequiredDetail");
                layOutEditor.HideTab("ItemTransactions");
                layOutEditor.HideTab("ItemVendors");
                layOutEditor.HideTab("ItemRelatedItems");
                layOutEditor.HideTab("ItemCustomerAliases");
            }

            // The variations tab appears only for items in the style item group.
            if(Data.ItemGroupRef.Id != SystemConsts.StyleItemGroupId)
                layOutEditor.HideTab("ItemVariations");

            if (_itemType == ItemTypeEnum.Kit) {
                layOutEditor.RemoveDisplayUnit("Price");
                layOutEditor.RemoveDisplayUnit("StdCost");
                layOutEditor.RemoveDisplayUnit("IncomeAccountRef");
                layOutEditor.RemoveDisplayUnit("SalesTaxCodeRef");
                layOutEditor.RemoveDisplayUnit("ClassRef");
            }

            // Weight and Volume stay only for Part, NonInventoryPart and Assembly.
            if (_itemType != ItemTypeEnum.Part && _itemType != ItemTypeEnum.NonInventoryPart && _itemType != ItemTypeEnum.Assembly) {
                layOutEditor.RemoveDisplayUnit("Weight");
                layOutEditor.RemoveDisplayUnit("Volume");
            }
            // Kinds that are not tracked lose the inventory account, bin, quantity, lot and
            // warranty fields. Tracked kinds lose ExpenseAccountRef instead.
            if (!ConversionsHelper.IsTrackQuantityType(_itemType))
            {
                layOutEditor.RemoveDisplayUnit("COGSAccountRef");
                layOutEditor.RemoveDisplayUnit("AssetAccountRef");
                layOutEditor.RemoveDisplayUnit("BinRef");
                layOutEditor.RemoveDisplayUnit("MaxQty");
                layOutEditor.RemoveDisplayUnit("TrackLotOrSerial");
                layOutEditor.RemoveDisplayUnit("WarrantyTypeRef");
            }
            else
            {
                layOutEditor.RemoveDisplayUnit("ExpenseAccountRef");
            }

            // For example, an Assembly keeps Weight, Volume, the build fields and the manufacturer
            // fields, but loses ReorderPoint and ReorderAmount here.
            if (_itemType != ItemTypeEnum.Part)
            {
                layOutEditor.RemoveDisplayUnit("ReorderPoint");
                layOutEditor.RemoveDisplayUnit("ReorderAmount");
            }
            // BuildPoint, BuildAmount and MakeTime apply only to assemblies.
            if (_itemType != ItemTypeEnum.Assembly)
            {
                layOutEditor.RemoveDisplayUnit("BuildPoint");
                layOutEditor.RemoveDisplayUnit("BuildAmount");
                layOutEditor.RemoveDisplayUnit("MakeTime");
            }
            // Manufacturer and UPC fields stay only for Part, Assembly and NonInventoryPart.
            if (_itemType != ItemTypeEnum.Part && _itemType != ItemTypeEnum.Assembly && _itemType != ItemTypeEnum.NonInventoryPart)
            {
                layOutEditor.RemoveDisplayUnit("ManufacturerRef");
                layOutEditor.RemoveDisplayUnit("ManufacturerPartNo");
                layOutEditor.RemoveDisplayUnit("UPC");
            }
        }

        /// <summary>
        /// LoadData must run before LoadDisplayContainers, which reads Data. Label templates are
        /// filtered by two hidden filters: IsActive equal to 1 and RecordType equal to the integer
        /// value of the Item type.
        /// </summary>
        public void LoadAll(int id)
        {
            LoadData(id);
            PrepareModel();
            LoadDisplayContainers();
            LabelTemplates = new LabelTemplateService(AppSession).List(new System.Collections.Generic.List<FilterField> {
                new FilterField { IsHidden = true, FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "1" },
                new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)RecordTypeEnum.Item).ToString() } });
        }
    }
}
