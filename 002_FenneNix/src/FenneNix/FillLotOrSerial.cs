/*
 * Maps one row of tblItemLotNumbers, a lot or serial entry on a fill bin, onto the FillBinBase
 * shape. Attributes bind each property to its ILNo column or to a joined table (item inventory,
 * bin, warranty type, lot or serial master). They also mark which properties are read-only, hidden
 * from layouts, or left out of save and load. Item, transaction type, source document, the three
 * references and the bin together form the bin group that the services filter on.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class FillLotOrSerial : FillBinBase, IAORecord
    {
        public FillLotOrSerial()
        {
            // Creating RecordInfo here means a fresh instance never has a null RecordInfo. The
            // record type starts as FillLotOrSerial.
            RecordInfo = new RecordInfoDetail();
            RecordType = RecordTypeEnum.FillLotOrSerial;
        }

        /// <summary>
        /// The primary key ILNoID is read-only and kept out of layouts.
        /// </summary>
        [NCColumn("ILNoID")]
        [NCExcludeFromLayout]
        [NCReadOnly]
        public override int Id
        {
            get;
            set;
        }

        /// <summary>
        /// TranType, DocNo and Ref1 to Ref3 locate the source document line. Of these, only
        /// TranType and DocNo are read-only.
        /// </summary>
        [NCColumn("ILNoTxnTypeID")]
        [NCReadOnly]
        public override RecordTypeEnum TranType
        {
            get;
            set;
        }

        [NCColumn("ILNoSourceID")]
        [NCReadOnly]
        public override int DocNo
        {
            get;
            set;
        }

        /// <summary>
        /// Declared as an inner join to ItemInventory on ILNoItemID, showing FullName and
        /// SalesDesc. It is excluded from inline editing.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ILNoItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item, PrimaryDesc = "SalesDesc")]
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.exclude)]
        public override EntityRef ItemRef
        {
            get;
            set;
        }

        [NCColumn("ILNoRefNo1")]
        [NCExcludeFromLayout]
        public override int Ref1
        {
            get;
            set;
        }

        [NCColumn("ILNoRefNo2")]
        [NCExcludeFromLayout]
        public override int Ref2
        {
            get;
            set;
        }

        [NCColumn("ILNoRefNo3")]
        [NCExcludeFromLayout]
        public override int Ref3
        {
            get;
            set;
        }

        /// <summary>
        /// The bin is required and declared as an inner join to tblBin on ILNoBinID.
        /// ApplyCompanyRules fills it from the line's default bin.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblBin", ForeignKey = "ILNoBinID", PrimaryKey = "BinID", PrimaryName = "BinName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Bin)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override EntityRef BinRef
        {
            get;
            set;
        }

        /// <summary>
        /// CustomRange takes its lower bound from MinQuantity, so negative quantities pass only on
        /// adjustment rows. Example: -5 is rejected on a transfer row but accepted on an Adjustment
        /// row.
        /// </summary>
        [NCColumn("ILNoQuantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Quantity")]
        [CustomRange(Maximum = double.MaxValue, PropertyName = "MinQuantity")]
        public override decimal Quantity
        {
            get;
            set;
        }

        [NCColumn("ILNoComment")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public virtual string Description
        {
            get;
            set;
        }

        [NCColumn("ILNoNumber")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public virtual string LotOrSerialNo
        {
            get;
            set;
        }

        [NCColumn("ILNoPartOf")]
        [NCExcludeFromLayout]
        public virtual string PartOf
        {
            get;
            set;
        }

        /// <summary>
        /// Declared as a left join, since a lot or serial entry may have no warranty type.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblWarrantyType", ForeignKey = "ILNoWarrantyTypeID", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.WarrantyType)]
        public virtual EntityRef WarrantyTypeRef
        {
            get;
            set;
        }

        /// <summary>
        /// Validated to the range 0 to 10000. ApplyCompanyRules copies the warranty type's Days
        /// here.
        /// </summary>
        [NCColumn("ILNoWarrantyDays")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0, 10000, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual int WarrantyDays
        {
            get;
            set;
        }

        /// <summary>
        /// The ILNoCreateTime column feeds RecordInfo's modified date.
        /// </summary>
        [NCRecordInfoColumns(ModifiedDate = "ILNoCreateTime")]
        public virtual RecordInfoDetail RecordInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Stored in ILNoCreateDate and read-only. The override only adds these mappings and passes
        /// straight through to the base.
        /// </summary>
        [NCColumn("ILNoCreateDate")]
        [UIHint("Date")]
        [NCReadOnly]
        public override DateTime Date
        {
            get
            {
                return base.Date;
            }

            set
            {
                base.Date = value;
            }
        }

        #region Additional Properties

        /// <summary>
        /// Required link to the lot or serial master in tblItem_LotSer. DocFillLotOrSerial joins
        /// its expiry date and custom fields through this reference.
        /// </summary>
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.exclude)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblItem_LotSer", ForeignKey = "ItemLotSerId", PrimaryKey = "TableID", PrimaryName = "LotSer", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.LotOrSerial)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual EntityRef LotOrSerialRef
        {
            get;
            set;
        }

        /// <summary>
        /// Location has no column in this table, so it is kept out of save, load and layout.
        /// </summary>
        [NCExcludeFromSave()]
        [NCExcludeFromLoad()]
        [NCExcludeFromLayout()]
        public override EntityRef LocationRef
        {
            get;
            set;
        }

        [NCExcludeFromSave()]
        [NCExcludeFromLoad()]
        [NCExcludeFromLayout()]
        [NCReportField(Include = false)]
        public virtual double MinQuantity
        {
            get
            {
                // Adjustments may carry negative quantities, so their floor is double.MinValue.
                // Every other transaction type floors at 0.
                if ((TranType == RecordTypeEnum.Adjustment) || (TranType == RecordTypeEnum.AdjustmentLineItem))
                    return double.MinValue;
                else
                    return 0.0;
            }
        }

        /// <summary>
        /// Not saved. The rate is computed on load by a database function from the row's
        /// transaction type, source, item and three references.
        /// </summary>
        [NCExcludeFromSave]
        [NCReportField(Include = false)]
        [NCCalculatedField(Formula = "dbo.fn_GetLineConversionForFillBin_ELVODEX(ILNoTxnTypeID,ILNoSourceID,ILNoItemID,ILNoRefNo1,ILNoRefNo2,ILNoRefNo3)")]
        public override decimal UomConversionRate
        {
            get
            {
                return base.UomConversionRate;
            }

            set
            {
                base.UomConversionRate = value;
            }
        }

        /// <summary>
        /// Loaded rows take their record type from a constant formula instead of a column, and it
        /// is never saved.
        /// </summary>
        [NCCalculatedField(Formula = "1130")]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public override RecordTypeEnum RecordType
        {
            get
            {
                return base.RecordType;
            }
            set
            {
                base.RecordType = value;
            }
        }

        #endregion Additional Properties
    }
}
