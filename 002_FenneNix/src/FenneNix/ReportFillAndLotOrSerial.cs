/*
 * Report row shape for lot or serial movements, read from a source whose columns carry Ref_Id
 * style names such as ItemRef_Id and BinRef_Id. It redeclares the base properties with report-side
 * joins and display attributes, and hides the internal references from report fields. It adds
 * MovementQuantity, exposes a joined location and ValueAmount, and pins the conversion rate to 1.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class ReportFillAndLotOrSerial : FillLotOrSerial
    {
        public ReportFillAndLotOrSerial()
        {
            // LotOrSerialRef starts as an empty reference, so it is never null on a fresh
            // instance.
            LotOrSerialRef = new EntityRef();
        }

        /// <summary>
        /// Id, TranType and DocNo are redeclared with no attributes of their own.
        /// </summary>
        public override int Id
        {
            get;
            set;
        }

        /// <summary>
        /// A second quantity with no base counterpart, displayed as a quantity.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Quantity")]
        public decimal MovementQuantity
        {
            get;
            set;
        }

        public override RecordTypeEnum TranType
        {
            get;
            set;
        }

        public override int DocNo
        {
            get;
            set;
        }

        /// <summary>
        /// Joined through ItemRef_Id, without the SalesDesc description that the base join shows.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemRef_Id", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public override EntityRef ItemRef
        {
            get;
            set;
        }

        /// <summary>
        /// The three references are kept out of report fields.
        /// </summary>
        [NCReportField(Include = false)]
        public override int Ref1
        {
            get;
            set;
        }

        [NCReportField(Include = false)]
        public override int Ref2
        {
            get;
            set;
        }

        [NCReportField(Include = false)]
        public override int Ref3
        {
            get;
            set;
        }

        /// <summary>
        /// The bin is declared as a left join here through BinRef_Id.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblBin", ForeignKey = "BinRef_Id", PrimaryKey = "BinID", PrimaryName = "BinName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Bin)]
        public override EntityRef BinRef
        {
            get;
            set;
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Quantity")]
        public override decimal Quantity
        {
            get;
            set;
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string Description
        {
            get
            {
                return base.Description;
            }

            set
            {
                base.Description = value;
            }
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string LotOrSerialNo
        {
            get;
            set;
        }

        public override string PartOf
        {
            get;
            set;
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblWarrantyType", ForeignKey = "WarrantyTypeRef_Id", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.WarrantyType)]
        public override EntityRef WarrantyTypeRef
        {
            get;
            set;
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override int WarrantyDays
        {
            get;
            set;
        }

        /// <summary>
        /// Date reads from ModifiedDate, the same column that feeds RecordInfo's modified date
        /// below, and is left out of report fields.
        /// </summary>
        [NCColumn("ModifiedDate")]
        [UIHint("Date")]
        [NCReportField(Include = false)]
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

        [NCJoinField(TableName = "tblItem_LotSer", ForeignKey = "LotOrSerialRef_Id", PrimaryKey = "TableID", PrimaryName = "LotSer", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.LotOrSerial)]
        public override EntityRef LotOrSerialRef
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the base class, location has a column here, joined to tblLocations through
        /// LocRef_Id.
        /// </summary>
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocRef_Id", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public override EntityRef LocationRef
        {
            get;
            set;
        }

        /// <summary>
        /// Always reports a rate of 1 and ignores assignments. It is kept out of load, layout and
        /// report fields.
        /// </summary>
        [NCReportField(Include = false)]
        [NCExcludeFromLoad()]
        [NCExcludeFromLayout]
        public override decimal UomConversionRate
        {
            get
            {
                return 1.0m;
            }

            set { }
        }

        [NCReportField(Include = false)]
        [NCRecordInfoColumns(ModifiedDate="ModifiedDate")]
        public override RecordInfoDetail RecordInfo
        {
            get
            {
                return base.RecordInfo;
            }

            set
            {
                base.RecordInfo = value;
            }
        }

        /// <summary>
        /// ValueAmount is exposed for display as an amount.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Amount")]
        public override decimal ValueAmount
        {
            get
            {
                return base.ValueAmount;
            }

            set
            {
                base.ValueAmount = value;
            }
        }
    }
}
