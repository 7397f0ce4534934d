using System.Linq;
using FenneNix;

namespace ELVODEX
{
    /// <summary>The popup listing the lots or serial numbers filled on one line of a document (docfilllotorserialForQtyController).
    /// The list's hidden filters DocNo, TranType and LineId (the line's id, kept in ILNoRefNo3) come back with the popup's reloads.</summary>
    public class DocFillLotOrSerialPopUpDisplayModel : AppPageModel
    {
        public DocFillLotOrSerialPopUpDisplayModel(RecordTypeEnum listType) : base(true)
        {
            Type = listType;
        }

        /// <summary>The list layout used (sales, sales order, purchase, stock memo or credit lots).</summary>
        public RecordTypeEnum Type { get; set; }

        public INCList NCListModel { get; set; }

        public void LoadAll(int lineId, int docNo, int tranType)
        {
            var list = new NCListModel<DocFillLotOrSerialCustom>(Type);
            list.ParentId = lineId;
            list.ParentType = DataServiceHelper.GetRecordType(tranType);
            list.LayoutType = LayoutTypeEnum.ChildList;
            list.Data = docNo;
            list.LoadListParameters(true);

            SetHiddenFilter(list, "DocNo", null, docNo);
            SetHiddenFilter(list, "TranType", null, tranType);
            SetHiddenFilter(list, "LineId", "ILNoRefNo3", lineId);

            var service = new DocFillLotOrSerialCustomService(AppSession);
            list.List = service.List(list.Filters.Fields);
            service.PrepareListForDisplay(list.List);
            NCListModel = list;
        }

        private static void SetHiddenFilter(INCList list, string propertyName, string fieldName, int value)
        {
            list.Filters.Fields.RemoveAll(f => f.PropertyName == propertyName);
            list.Filters.Fields.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = propertyName,
                FieldName = fieldName,
                FilterValueArray = value.ToString(),
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncInt
            });
        }
    }
}
