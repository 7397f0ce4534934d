/*
 * Page model for a kit item on a transaction line. The constructor records the transaction type,
 * document, line and item keys, and picks a menu id for three transaction types. Load and Save
 * each build a new KitItemForSaleHelper over this model and AppSession and delegate to it. Those
 * calls depend on the keys set in the constructor.
 */
using FenneNix;
using System.Collections.Generic;
using System.Linq;

namespace ELVODEX
{
    public class KitItemForSaleModel : AppPageModel, IKitItemForSaleModel
    {
        public KitItemForSaleModel(int tranType, int docNo, int lineId, int itemId)
        {
            // The raw int from the caller is converted to RecordTypeEnum with EnumHelper.ParseInt.
            TranType = EnumHelper<RecordTypeEnum>.ParseInt(tranType);
            DocNo = docNo;
            LineId = lineId;
            ItemId = itemId;
            // IsPublic always starts false here. The JSON model gets it only from its setter.
            IsPublic = false;
            // For any transaction type other than Order, Invoice or PurchasingOrder, MenuId keeps
            // whatever value AppPageModel gives it.
            if (TranType == RecordTypeEnum.Order) this.MenuId = 155;
            if (TranType == RecordTypeEnum.Invoice) this.MenuId = 158;
            if (TranType == RecordTypeEnum.PurchasingOrder) this.MenuId = 156;
        }

        public KitItemForSale Data
        {
            get; set;
        }

        public RecordTypeEnum TranType
        {
            get;
            set;
        }

        public int DocNo
        {
            get;
            set;
        }
        public int LineId
        {
            get;
            set;
        }
        public int ItemId
        {
            get;
            set;
        }

        public ItemTypeEnum ItemType
        {
            get;
            set;
        }

        public void Load()
        {
            // A fresh helper is made per call, so no helper state carries between Load and Save.
            var helper = new KitItemForSaleHelper(this, AppSession);
            helper.Load();
        }

        /// <summary>
        /// Excluded from Newtonsoft.Json output, matching the JSON model, so these lists never
        /// travel in serialised form.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public List<FenneNix.PropertyUnit> PropertyUnits
        {
            get;
            set;
        }
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public List<CustomFieldDefinition> CustomFieldDefinitions
        {
            get;
            set;
        }

        public void Save()
        {
            var helper = new KitItemForSaleHelper(this, AppSession);
            helper.Save();
        }

        public bool IsPublic { get; set; }
    }
}
