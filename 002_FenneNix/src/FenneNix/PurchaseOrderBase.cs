/*
 * Describes a purchase order as a set of properties whose attributes tie each one to a PO-prefixed
 * column, a joined lookup table, or validation and display rules. Most members override
 * PurchaseDoc properties and pass straight through to the base storage, so here they only add new
 * column names and rules to inherited data. Both constructors run Init, so every new instance has
 * a non-null ShipAddress. Validation uses DataAnnotations attributes, with messages and display
 * names taken from resource types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public class PurchaseOrderBase : PurchaseDoc
	{
		/// <summary>
		/// Passes RecordTypeEnum.PurchaseOrder to the base, so an instance built with a session
		/// starts with its record type set; the parameterless constructor passes no record type.
		/// </summary>
		public PurchaseOrderBase(SessionInfo session) : base(session, RecordTypeEnum.PurchaseOrder)
		{
			Init();
		}

		public PurchaseOrderBase()
		{
			Init();
		}

		/// <summary>
		/// Called by both constructors so ShipAddress starts as an empty Address rather than null;
		/// LineItems and BillAddress get no such default and stay null until assigned.
		/// </summary>
		private void Init()
		{
			ShipAddress = new Address();
		}

		/// <summary>
		/// Marked out of save, load and layout, and never initialised in this class, so code that
		/// reads it must allow for null.
		/// </summary>
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public List<LineItem> LineItems { get; set; }

		/// <summary>
		/// The range from 1 to int.MaxValue makes a DocNo of 0, the int default, fail validation
		/// until a real number is assigned.
		/// </summary>
		[NCColumn(Name = "POID")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[Range(1, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]     
		public override int DocNo
		{
			get => base.DocNo;
            set => base.DocNo = value;
		}

		[NCColumn(Name = "POTranID")]
		[NCReadOnly]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		public override RecordTypeEnum TranType
		{
			get => base.TranType;
            set => base.TranType = value;
		}

		[NCColumn("POIsClosed")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCReadOnly]
		public bool IsClosed { get; set; }

		/// <summary>
		/// This is the one Inner join among the NCJoinField lookups here; Required fails when
		/// VendorRef is null, and AllowEmptyStrings only matters for string values.
		/// </summary>
		[NCJoinField(
			TableName = "Vendor",
			ForeignKey = "POVendorID",
			PrimaryKey = "NCVendorID",
			PrimaryName = "Name",
			Type = JoinTypeEnum.Inner,
			RecordType = RecordTypeEnum.Vendor)]
		[Required(AllowEmptyStrings=false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		public override EntityRef VendorRef { get => base.VendorRef; set => base.VendorRef = value; }

		/// <summary>
		/// Required at validation even though its join to tblLocations is Left, unlike the Inner
		/// vendor join above.
		/// </summary>
		[Required(AllowEmptyStrings=false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCJoinField(
			TableName = "tblLocations",
			ForeignKey = "POLocationID",
			PrimaryKey = "LocID",
			PrimaryName = "LocLocation",
			Type = JoinTypeEnum.Left,
			RecordType = RecordTypeEnum.Location)]
		public override EntityRef LocationRef { get => base.LocationRef; set => base.LocationRef = value; }

        [NCColumn(Name = "POOrderDate")]
		[UIHint("Date")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		public override DateTime Date { get => base.Date; set => base.Date = value; }

        /// <summary>
        /// PromiseDate is kept in the POShipDate column, not a column named after the property.
        /// </summary>
        [NCColumn(Name = "POShipDate")]
		[UIHint("Date")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		public DateTime PromiseDate { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(
			TableName = "ShipMethod",
			ForeignKey = "POShipMethodID",
			PrimaryKey = "NCShipMethodID",
			PrimaryName = "Name",
			Type = JoinTypeEnum.Left,
			RecordType = RecordTypeEnum.ShipMethod)]
		public EntityRef ShipMethodRef { get; set; }

        [NCColumn(Name = "POFOB")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		public string FOB { get; set; }

		[UIHint("TextArea")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn(Name = "PODescription")]
        public override string Memo { get => base.Memo; set => base.Memo = value; }

		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCJoinField(
			TableName = "Class",
			ForeignKey = "POClassID",
			PrimaryKey = "NCClassID",
			PrimaryName = "FullName",
			Type = JoinTypeEnum.Left,
			RecordType = RecordTypeEnum.Class)]
		public override EntityRef ClassRef { get => base.ClassRef; set => base.ClassRef = value; }

		/// <summary>
		/// The only join here that also names a PrimaryDesc, pairing the currency Name with its
		/// Code.
		/// </summary>
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCJoinField(
			TableName = "Currency",
			ForeignKey = "POCurrencyID",
			PrimaryKey = "NCCurrencyID",
			PrimaryName = "Name",
			PrimaryDesc = "Code",
			Type = JoinTypeEnum.Left,
			RecordType = RecordTypeEnum.Currency)]
		public override EntityRef CurrencyRef { get => base.CurrencyRef; set => base.CurrencyRef = value; }

        /// <summary>
        /// The lower bound 0.0000001 rejects a rate of zero or below; for example 0 fails
        /// validation while 0.5 passes.
        /// </summary>
        [Range(0.0000001, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		[NCColumn(Name = "POFXRate")]
		public override decimal ExchangeRate { get => base.ExchangeRate; set => base.ExchangeRate = value; }

        /// <summary>
        /// Matches two key pairs, POPayToId to SeqNo and POVendorID to VendorID, so one address row
        /// is chosen by both the vendor and the sequence number.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCParedJoinField(
			TableName = "tblVendorAddresses",
			ForeignKey = "POPayToId",
			PrimaryKey = "SeqNo",
			PrimaryName = "AddTitle",
			Type = JoinTypeEnum.Inner,
			SourceForeignKey = "POVendorID",
			SourcePrimaryKey = "VendorID",
			RecordType = RecordTypeEnum.VendorAddress)]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public override EntityRef BillAddressRef { get => base.BillAddressRef; set => base.BillAddressRef = value; }

        /// <summary>
        /// Linked to BillAddressRef through NCJoinAddressExt with VendorAddress as its object type,
        /// and left out of save.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCExcludeFromSave]
		[NCReadOnly]
		[NCJoinAddressExt(PropertyName = "BillAddressRef", ObjectType = typeof(VendorAddress))]
		public Address BillAddress { get; set; }

		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCJoinField(
			TableName = "Term",
			ForeignKey = "POTermID",
			PrimaryKey = "NCTermID",
			PrimaryName = "Name",
			Type = JoinTypeEnum.Left,
			RecordType = RecordTypeEnum.Term)]
		public override EntityRef TermRef { get => base.TermRef; set => base.TermRef = value; }

		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCReadOnly]
		public Address ShipAddress { get; set; }

		/// <summary>
		/// Maps the four audit values to their PO columns for created and modified date and user.
		/// </summary>
		[NCRecordInfoColumns(CreatedDate = "POCreatedDate", ModifiedDate = "POLastModified", CreatedBy = "POCreatedByUser", ModifiedBy = "POLastModifiedBy")]
		[NCReadOnly]
		public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

		[UIHint("TextArea")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn(Name = "POInternalNotes")]
        public override string InternalNotes { get => base.InternalNotes; set => base.InternalNotes = value; }

		/// <summary>
		/// Returns the constant "tblPO" for every instance and has no setter.
		/// </summary>
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public override string CustomFieldTable => "tblPO";

		/// <summary>
		/// The property is named IsApproved but stored in the POSent column, and is read-only.
		/// </summary>
		[NCColumn(Name = "POSent")]
		[NCReadOnly]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		public bool IsApproved { get; set; }

		/// <summary>
		/// An auto-property override gets its own backing field, so unlike the other overrides it
		/// neither reads nor writes base.StatusType; its attribute points at the StatusTypeId field
		/// of StatusRef.
		/// </summary>
		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCJoinFieldExtension(
            PropertyName = "StatusRef",
            FieldName = "StatusTypeId")]
		public override StatusTypeEnum StatusType { get; set; }

		/// <summary>
		/// Read-only total kept in POAmount and shown with the Amount UI hint.
		/// </summary>
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCColumn(Name = "POAmount")]
        [NCReadOnly]
        [UIHint("Amount")]
        public override decimal TotalAmount { get => base.TotalAmount; set => base.TotalAmount = value; }
	}
}
