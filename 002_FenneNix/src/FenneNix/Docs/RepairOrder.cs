/*
 * Models a repair order: a sales document whose lines are repair items, each holding component
 * items. The attributes map its properties to repair-order columns and joins. The StatusRef setter
 * validates a status change and raises the closed or reopened flags; CloseROIfNecessary,
 * ReopenROIfNecessary and VoidIfNecessary act on those flags and on _docWasVoided against a
 * caller's connection, then clear them. The line and component save and delete methods change rows
 * in a transaction, keep line numbers contiguous in memory and in the lot and WIP tables, save the
 * header through CalculateAndSave and commit. After that, a background task with a cloned session
 * recalculates inventory availability and updates the inventory ledger.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace FenneNix
{
    /// <summary>
    /// Pickers and lookups show and key a repair order by its document number.
    /// </summary>
    [NCDisplayHint(ValueProperty = "DocNo", TextProperty = "DocNo")]
    public class RepairOrder : SalesDoc, IPostingDoc, ISyncedDoc
    {
        /// <summary>
        /// Read and reset by VoidIfNecessary; while it is true that method zeroes fill quantities,
        /// deletes the order's lot rows and removes ledger and WIP entries.
        /// </summary>
        internal bool _docWasVoided;
        /// <summary>
        /// Set by the StatusRef setter when the status moves away from a type at or above
        /// PartiallyReceived; ReopenROIfNecessary consumes it and sets it back to false.
        /// </summary>
        internal bool _docWasReopened;
        /// <summary>
        /// Set by the StatusRef setter only after a move to Closed passes GetIsClosable; cleared on
        /// every later status assignment to a loaded order and by CloseROIfNecessary once it has
        /// closed the lines.
        /// </summary>
        internal bool _docWasClosed;

        /// <summary>
        /// Backing field for StatusRef; once the order is loaded the setter writes the new Id and
        /// Name into this same instance instead of replacing it.
        /// </summary>
        internal EntityRef _statusRef;

        /// <summary>
        /// InitializeOrder runs after the base constructor, so every new order starts with an empty
        /// line list and revision 1.
        /// </summary>
        public RepairOrder(SessionInfo session, RecordTypeEnum tranType) : base(session, tranType)
        {
            InitializeOrder();
        }

        /// <summary>
        /// Passes straight through to the base value, while the exclusion attributes keep it out of
        /// the layout, load and save mappings for this document.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public override EntityRef OrderSourceRef
        {
            get { return base.OrderSourceRef; }
            set
            {
                base.OrderSourceRef = value;
            }
        }

        /// <summary>
        /// Builds an order with no session and the RepairOrder record type, then gives it the same
        /// empty line list and revision as the other constructor.
        /// </summary>
        public RepairOrder()
            : base(null, RecordTypeEnum.RepairOrder)
        {
            InitializeOrder();
        }

        /// <summary>
        /// An empty LineItems list lets Calculate, the amount properties and the LINQ lookups work
        /// on a new order that has no lines yet.
        /// </summary>
        internal void InitializeOrder()
        {
            LineItems = new List<RepairOrderLineItem>();
            Revision = 1;
        }

        /// <summary>
        /// Custom field values for this document are kept against the tblRepairOrder table name;
        /// the property itself is neither loaded nor saved.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override string CustomFieldTable
        {
            get
            {
                return "tblRepairOrder";
            }
        }

        /// <summary>
        /// DocNo maps to the ROID column; the same number filters line items by ROIROID on load and
        /// identifies the order's lot, WIP and line rows in the raw SQL below.
        /// </summary>
        [NCColumn("ROID")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override int DocNo
        {
            get
            {
                return base.DocNo;
            }

            set
            {
                base.DocNo = value;
            }
        }

        /// <summary>
        /// Maps to ROTranTypeID; the getter always returns RepairOrder whatever the setter stored
        /// in the base.
        /// </summary>
        [NCColumn("ROTranTypeID")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override RecordTypeEnum TranType
        {
            get
            {
                // Every SQL filter, lot key and stamp in this class that reads TranType therefore
                // gets the repair-order type, even if a different value was assigned.
                return RecordTypeEnum.RepairOrder;
            }
            set
            {
                base.TranType = value;
            }
        }

        /// <summary>
        /// Left join to Customer through ROCustomerID; when that column is null the IsInternal
        /// formula yields true, which turns off tax calculation and relaxes GetIsClosable.
        /// </summary>
        [NCJoinField(TableName = "Customer", ForeignKey = "ROCustomerID", PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Customer)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef CustomerRef
        {
            get
            {
                return base.CustomerRef;
            }
            set
            {
                base.CustomerRef = value;
            }
        }

        /// <summary>
        /// The ship-to address is joined on both ROShipToID and the order's customer id, so an
        /// address row only matches if it belongs to the same customer.
        /// </summary>
        [NCParedJoinField(TableName = "tblAddresses", ForeignKey = "ROShipToID", PrimaryKey = "AddSeqNo", PrimaryName = "AddTitle", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.CustomerAddress, SourceForeignKey = "ROCustomerID", SourcePrimaryKey = "AddSourceID")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef ShipToRef
        {
            get
            {
                return base.ShipToRef;
            }
            set
            {
                base.ShipToRef = value;
            }
        }

        /// <summary>
        /// Bill and ship addresses pass through to the base and are excluded from load and save for
        /// this document.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override CustomerAddress BillAddress
        {
            get
            {
                return base.BillAddress;
            }
            set
            {
                base.BillAddress = value;
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override CustomerAddress ShipAddress
        {
            get
            {
                return base.ShipAddress;
            }
            set
            {
                base.ShipAddress = value;
            }
        }

        [NCJoinField(TableName = "Class", ForeignKey = "ROClassID", PrimaryKey = "NCClassID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef ClassRef
        {
            get
            {
                return base.ClassRef;
            }
            set
            {
                base.ClassRef = value;
            }
        }

        /// <summary>
        /// The order date is stored in ROOrderDate and shown as a date field.
        /// </summary>
        [NCColumn("ROOrderDate")]
        [UIHint("Date")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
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

        [NCJoinField(TableName = "Term", ForeignKey = "ROTermID", PrimaryKey = "NCTermID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Term)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef TermRef
        {
            get
            {
                return base.TermRef;
            }
            set
            {
                base.TermRef = value;
            }
        }

        /// <summary>
        /// The customer PO is validated to at most 25 characters, with the message taken from the
        /// MaxStringLen resource.
        /// </summary>
        [NCColumn("ROCustomerPO")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(25, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override string CustomerPO
        {
            get
            {
                return base.CustomerPO;
            }
            set
            {
                base.CustomerPO = value;
            }
        }
        /// <summary>
        /// Created and modified dates and users map to the four RO record-info columns named here.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "RODateCreated", ModifiedDate = "ROLastModified", CreatedBy = "ROUserCreated", ModifiedBy = "ROUserLastModified")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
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

        #region Totals
        /// <summary>
        /// Left join to ItemDiscount; DiscountSalesTaxCodeRef below is resolved through this
        /// reference.
        /// </summary>
        [NCJoinField(TableName = "ItemDiscount", ForeignKey = "ROItemDiscountID", PrimaryKey = "NCItemDiscountID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Discount)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef DiscountRef
        {
            get
            {
                return base.DiscountRef;
            }
            set
            {
                base.DiscountRef = value;
            }
        }

        /// <summary>
        /// Not saved: resolved by joining the discount's own SalesTaxCodeRef to SalesTaxCode;
        /// CalculateTaxes uses it as the discount's tax code for every line.
        /// </summary>
        [NCExcludeFromSave]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinedJoinField(TableName = "SalesTaxCode", ForeignKey = "SalesTaxCodeRef", PrimaryKey = "NCSalesTaxCodeID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesTaxCode, SourceProperty = "DiscountRef")]
        public override EntityRef DiscountSalesTaxCodeRef { get; set; }

        /// <summary>
        /// Stored in RODiscountAmount and displayed with the negative-amount hint.
        /// </summary>
        [NCColumn("RODiscountAmount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("NegativeAmount")]
        public override decimal DiscountAmount
        {
            get
            {
                return base.DiscountAmount;
            }
            set
            {
                base.DiscountAmount = value;
            }
        }

        /// <summary>
        /// Auto-property override stored in RORev; InitializeOrder sets 1 for new orders.
        /// </summary>
        [NCColumn("RORev")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override Int16 Revision { get; set; }

        /// <summary>
        /// Stored in RODiscountIsByAmount and hidden from the layout.
        /// </summary>
        [NCColumn("RODiscountIsByAmount")]
        [NCExcludeFromLayout]
        public override Boolean DiscountIsByAmount
        {
            get { return base.DiscountIsByAmount; }
            set
            {
                base.DiscountIsByAmount = value;
            }
        }


        /// <summary>
        /// Required; joined to tblRMAStatus through ROStatus, and StatusType is filled from the
        /// same join's StatusTypeId column.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "ROStatus", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef StatusRef
        {
            get { return _statusRef; }
            set
            {
                // Before the order is loaded the value is stored as given, with no status lookup,
                // line check or flag change, so hydration can assign the saved status.
                if (!IsLoaded)
                {
                    _statusRef = value;
                    return;
                }

                // After load, the status row is fetched by id so that its StatusType and Name, not
                // those of the incoming reference, drive the checks below.
                DocStatus status = new DocStatusService(AppSession).Load(value.Id);

                // The previous type is captured before StatusType is overwritten at the end of the
                // setter.
                StatusTypeEnum oldStatusType = StatusType;

                // Reset on every assignment, so the flag ends up true only when this latest
                // assignment is a valid move to Closed.
                _docWasClosed = false;
                // did a change take place
                if (oldStatusType != status.StatusType)
                {
                    // An order with no lines cannot take a status whose type ranks above Waiting;
                    // the error text names the rejected status.
                    if (status.StatusType > StatusTypeEnum.Waiting && LineItems.Count == 0)
                    {
                        throw new Exception(String.Format(Resources.ValidationErrors.ChangeStatus_NoLines, status.Name));
                    }

                    // Any change away from a type at or above PartiallyReceived marks the order
                    // reopened, including a change to Closed, so both flags can be true after one
                    // assignment.
                    if (oldStatusType >= StatusTypeEnum.PartiallyReceived)
                    {
                        _docWasReopened = true;
                    }

                    // Moving to Closed throws unless GetIsClosable allows it; the status is then
                    // left unchanged because the throw comes before the assignments below.
                    if (status.StatusType == StatusTypeEnum.Closed)
                    {
                        if (!GetIsClosable())
                        {
                            throw new Exception(Resources.ValidationErrors.CannotCloseRepairOrder);
                        }
                        _docWasClosed = true;
                    }
                }

                // Id, Name and StatusType are written even when the type did not change, so a
                // status with the same type but a different row still updates.
                _statusRef.Id = status.Id;
                _statusRef.Name = status.Name;
                StatusType = status.StatusType;

            }
        }

        /// <summary>
        /// Not saved; loaded from the status join's StatusTypeId and compared by IsReadOnly,
        /// CanProcess and the StatusRef setter.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public override StatusTypeEnum StatusType
        {
            get { return base.StatusType; }
            set
            {
                base.StatusType = value;
            }
        }

        /// <summary>
        /// Left join to tblPriceLevel through ROPriceLevel.
        /// </summary>
        [NCJoinField(TableName = "tblPriceLevel", ForeignKey = "ROPriceLevel", PrimaryKey = "PriceLevelID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PriceLevel)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public EntityRef PriceLevelRef { get; set; }

        /// <summary>
        /// Estimated completion date stored in ROEstCompletionDate.
        /// </summary>
        [NCColumn("ROEstCompletionDate")]
        [UIHint("Date")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public DateTime EstCompletionDate { get; set; }

        /// <summary>
        /// Federal taxable and tax amounts map to two RO columns; the internal setter lets
        /// CalculateTaxes replace the object on each run.
        /// </summary>
        [NCExcludeFromLayout]
        [NCSalesTaxInfoFields(TaxAmountField = "ROFedTaxAmount", TaxableAmountField = "ROFedTaxableAmount")]
        public override SalesTaxInfo FedSalesTaxInfo
        {
            get { return base.FedSalesTaxInfo; }
            internal set
            {
                base.FedSalesTaxInfo = value;
            }
        }

        /// <summary>
        /// State taxable and tax amounts map to two RO columns and are rebuilt by CalculateTaxes in
        /// the same way as the federal ones.
        /// </summary>
        [NCExcludeFromLayout]
        [NCSalesTaxInfoFields(TaxAmountField = "ROStateTaxAmount", TaxableAmountField = "ROStateTaxableAmount")]
        public override SalesTaxInfo StateSalesTaxInfo
        {
            get { return base.StateSalesTaxInfo; }
            internal set
            {
                base.StateSalesTaxInfo = value;
            }
        }

        /// <summary>
        /// Left join to ItemSalesTax through ROTaxID; ItemSalesTaxRate below is read from this
        /// join.
        /// </summary>
        [NCJoinField(TableName = "ItemSalesTax", ForeignKey = "ROTaxID", PrimaryKey = "NCItemSalesTaxID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ItemSalesTax)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef ItemSalesTaxRef
        {
            get
            {
                return base.ItemSalesTaxRef;
            }
            set
            {
                base.ItemSalesTaxRef = value;
            }
        }

        /// <summary>
        /// Not saved: the TaxRate of the joined item sales tax, passed into every
        /// CalcTargetSalesTax call.
        /// </summary>
        [NCJoinFieldExtension(FieldName = "TaxRate", PropertyName = "ItemSalesTaxRef")]
        [NCExcludeFromSave]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Percent")]
        public override decimal ItemSalesTaxRate { get; set; }

        /// <summary>
        /// Stored in ROEstAmount; Calculate resets it and sums each component's EstPriceExt.
        /// </summary>
        [NCColumn("ROEstAmount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Amount")]
        public decimal EstSubtotalAmount { get; set; }

        #endregion Totals

        [NCJoinField(TableName = "ShipMethod", ForeignKey = "ROShipMethodID", PrimaryKey = "NCShipMethodID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ShipMethod)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef ShipMethodRef
        {
            get
            {
                return base.ShipMethodRef;
            }
            set
            {
                base.ShipMethodRef = value;
            }
        }

        /// <summary>
        /// The tracking number is kept in the ROShipDocRef column.
        /// </summary>
        [NCColumn("ROShipDocRef")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Track")]
        public string TrackingNo { get; set; }

        [NCJoinField(TableName = "SalesRep", ForeignKey = "ROSalesRepID", PrimaryKey = "NCSalesRepID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesRep)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef SalesRepRef
        {
            get
            {
                return base.SalesRepRef;
            }
            set
            {
                base.SalesRepRef = value;
            }
        }

        /// <summary>
        /// Stored in ROAmount; this class only passes it through to the base.
        /// </summary>
        [NCColumn("ROAmount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Amount")]
        public override decimal TotalAmount
        {
            get
            {
                return base.TotalAmount;
            }

            set
            {
                base.TotalAmount = value;
            }
        }

        #region Calculated Props
        /// <summary>
        /// Flattens every component of every line and sums PriceExt for quantity-tracked item
        /// types; for components of 100 (tracked) and 40 (not tracked) it returns 100.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [UIHint("Amount")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal PartsAmount
        {
            get
            {
                return LineItems.SelectMany(i => i.ComponentItems, (i, c) => new {i, c}).Where((a) => a.c.ItemType.IsTrackQuantityType()).Sum(a => a.c.PriceExt);
            }
        }

        /// <summary>
        /// Same flattening with the opposite filter, so for the example above it returns 40, and
        /// the two amounts add up to the component PriceExt total that Calculate puts in
        /// SubTotalAmount.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [UIHint("Amount")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal NonPartsAmount
        {
            get
            {
                return LineItems.SelectMany(i => i.ComponentItems, (i, c) => new { i, c }).Where((a) => !a.c.ItemType.IsTrackQuantityType()).Sum(a => a.c.PriceExt);
            }
        }

        /// <summary>
        /// Sums StdCostExt over all components, tracked or not.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [UIHint("Amount")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal TotalStdCost
        {
            get
            {
                return LineItems.SelectMany(i => i.ComponentItems, (i, c) => c).Sum((i) => i.StdCostExt);
            }
        }

        /// <summary>
        /// Computed in SQL as 1 when the order has no customer and 0 otherwise; not saved.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromSave]
        [NCCalculatedField(Formula = "case when tblRepairOrder.ROCustomerID is null then 1 else 0 end ")]
        public Boolean IsInternal { get; set; }

        #endregion

        /// <summary>
        /// Lines are kept out of the header save and load; LoadItemsAndComponents fills them, and
        /// the line and component methods below change them.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public List<RepairOrderLineItem> LineItems { get; set; }

        #region IPostingDoc Members

        /// <summary>
        /// Read-only external reference made up of the three RO columns named here.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCReadOnly]
        [NCDocExternalRefColumns("ROQBTxnID", "ROQBDocNo", "ROSyncQB")]
        public DocExternalRef IntegrationRef { get; set; }

        /// <summary>
        /// Set by CloseROIfNecessary to the latest line close date once every line has one,
        /// otherwise null.
        /// </summary>
        [UIHint("Date")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public DateTime? PostingDate { get; set; }
        #endregion

        #region ISyncedDoc Members
        /// <summary>
        /// Loaded from the PostingDate column but never saved from here; CloseROIfNecessary copies
        /// PostingDate into it.
        /// </summary>
        [UIHint("Date")]
        [NCColumn("PostingDate")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromSave]
        public DateTime? ClosedDate { get; set; }
        #endregion

        #region VolatileProps

        /// <summary>
        /// Derived from StatusType and the setter does nothing; once the status is at or above
        /// Closed the delete methods throw DocIsReadOnly.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override bool IsReadOnly { get => StatusType >= StatusTypeEnum.Closed; set { } }

        /// <summary>
        /// Allocate refuses to run until the status type is at least Approved.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override bool CanProcess { get => StatusType >= StatusTypeEnum.Approved; }

        /// <summary>
        /// The currency, location, shipping, memo, notes, FOB and contact properties in this region
        /// pass through to the base but are excluded from layout, load and save, and most are
        /// hidden from JSON.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [JsonIgnore]
        public override EntityRef CurrencyRef { get => base.CurrencyRef; set => base.CurrencyRef = value; }

        /// <summary>
        /// Reads as 1 whatever the base holds, and the setter writes 1 to the base whatever value
        /// is passed.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public override System.Decimal ExchangeRate { get => 1; set => base.ExchangeRate = 1; }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [JsonIgnore]
        public override EntityRef LocationRef { get => base.LocationRef; set => base.LocationRef = value; }

        /// <summary>
        /// Excluded from storage, yet CalculateTaxes still taxes this amount when ShipMethodRef is
        /// set.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [JsonIgnore]
        public override decimal ShipAmount { get => base.ShipAmount; set => base.ShipAmount = value; }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [JsonIgnore]
        public override EntityRef ShipSalesTaxCodeRef { get => base.ShipSalesTaxCodeRef; set => base.ShipSalesTaxCodeRef = value; }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [JsonIgnore]
        public override SalesTaxCode ShipSalesTaxCode { get => base.ShipSalesTaxCode; internal set => base.ShipSalesTaxCode = value; }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [JsonIgnore]
        public override string Memo { get => base.Memo; set => base.Memo = value; }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [JsonIgnore]
        public override string InternalNotes { get => base.InternalNotes; set => base.InternalNotes = value; }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [JsonIgnore]
        public override string FOB { get => base.FOB; set => base.FOB = value; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [JsonIgnore]
        public override EntityRef ContactRef { get => base.ContactRef; set => base.ContactRef = value; }
        #endregion

        /// <summary>
        /// Sets SubTotalAmount and EstSubtotalAmount from component extensions only, then
        /// recomputes taxes; nothing is saved here. Two components with PriceExt 30 and 20 and
        /// EstPriceExt 25 and 25 give 50 and 50.
        /// </summary>
        public void Calculate()
        {
            SubTotalAmount = 0;
            EstSubtotalAmount = 0;

            foreach (RepairOrderLineItem item in LineItems)
            {
                foreach (var componentItem in item.ComponentItems)
                {
                    SubTotalAmount += componentItem.PriceExt;
                    EstSubtotalAmount += componentItem.EstPriceExt;
                }
            }

            // Taxes are rebuilt from the components on each call, replacing the previous
            // SalesTaxInfo objects.
            CalculateTaxes();
        }

        /// <summary>
        /// Adds or updates a line through RepairOrderLineItemService with the given properties
        /// excluded, and returns the saved object from the service.
        /// </summary>
        public RepairOrderLineItem SaveRepairOrderLineItem(RepairOrderLineItem roi, string[] excludedProperties = null)
        {
            // An Id of 0 marks a new line: it gets the next line number and is added to LineItems;
            // an existing line keeps its number and is not added again.
            if (roi.Id == 0)
            {
                // Numbering is 1-based from the current count, so an order that holds two lines
                // gives the new one LineNo 3.
                roi.LineNo = Convert.ToInt16(LineItems.Count() + 1);
                LineItems.Add(roi);
            }

            // Stamps the order's number and type so the line row is tied to this order; TranType
            // always reads RepairOrder here.
            roi.DocNo = DocNo;
            roi.TranType = TranType;

            RepairOrderLineItemService service = new RepairOrderLineItemService(AppSession);
            service.ExcludeProperties = excludedProperties;
            // The instance the service returns is what the caller gets; the one placed in
            // LineItems is the instance that was passed in.
            roi = service.Save(roi);            

            return roi;
        }

        /// <summary>
        /// Deletes a line and its lot, WIP and ledger traces in one transaction, then renumbers
        /// later lines in the database and in memory.
        /// </summary>
        public bool DeleteRepairOrderLineItem(int lineId)
        {
            if (IsReadOnly)
            {
                throw new Exception(Resources.ValidationErrors.DocIsReadOnly);
            }

            // The line is looked up by row id among the loaded lines.
            RepairOrderLineItem roi = LineItems.Where((i)=>i.Id == lineId).FirstOrDefault();

            // Closed lines cannot be deleted.
            if (roi.IsClosed)
            {
                throw new Exception(Resources.ValidationErrors.ROIClosed);
            }

            // The service and the raw SQL share this connection, so all of them run inside the
            // same transaction.
            DBConn db = AppSession.GetDBContext();
            RepairOrderLineItemService service = new RepairOrderLineItemService(AppSession);
            service.DB = db;

            try
            {
                // Fill bins of tracked components are loaded before the transaction starts, so the
                // background ledger step after commit still knows which bins and lots to remove.
                foreach (var comp in roi.ComponentItems.Where((c)=>c.ItemType.IsTrackQuantityType()))
                {
                    comp.GetAndPopulateFillBin(this, roi.LineNo, comp.LineNo, 0, AppSession, db);
                }

                db.OpenConnection();
                db.StartTransaction();


                db.ExecNonQuery(string.Format("Update tblRepairOrderItem set ROIDisplayOrder=ROIDisplayOrder-1 where ROIROID={0} and ROIROTranTypeID={1} and ROIDisplayOrder > {2} ",
                                        DocNo, (Int32)TranType, roi.LineNo));

                // WIP valuation rows for the line are deleted and later line references shifted
                // down only when the IsDebug or IsSaaS system flag is set.
                if (SystemVariables.IsDebug || SystemVariables.IsSaaS)
                {
                    db.ExecNonQuery(string.Format("delete tblItemLotValuationWip  where DocNo={0} and TranType={1} and LineNoOrStepId = {2} ",
                        DocNo, (Int32)TranType, roi.LineNo));
                    db.ExecNonQuery(string.Format("Update  tblItemLotValuationWip set LineNoOrStepId=LineNoOrStepId-1 where DocNo={0} and TranType={1} and LineNoOrStepId > {2} ",
                                        DocNo, (Int32)TranType, roi.LineNo));
                }


                // Lot rows are keyed by transaction type, document number and the line number in
                // ItemLotRefNo1; the deleted line's rows go first, then later rows move down by
                // one.
                db.ExecNonQuery(string.Format(" delete from [tblItemLot] where [ItemLotTxnTypeID] = {0} AND [ItemLotSourceID] ={1} AND [ItemLotRefNo1]={2} ",
                    (Int32)TranType, DocNo, roi.LineNo));

                db.ExecNonQuery(string.Format(" Update [tblItemLot]  set ItemLotRefNo1 = ItemLotRefNo1 -1  where [ItemLotTxnTypeID] = {0} AND [ItemLotSourceID] ={1} and ItemLotRefNo1 > {2} ",
                    (Int32)TranType, DocNo, roi.LineNo));

                // The row is deleted before the in-memory list changes, so a failure here leaves
                // LineItems as it was while the transaction rolls back.
                service.Delete(lineId);
                LineItems.Remove(roi);
                foreach (var lineItem in LineItems)
                {
                    if (lineItem.LineNo > roi.LineNo)
                    {
                        lineItem.LineNo--;
                    }
                }

                // The header is saved on the same connection, so it commits or rolls back together
                // with the line delete.
                CalculateAndSave(db);

                if (db.HasTransaction)
                {
                    db.CommitTransaction();
                }

                // The task started here is not awaited, so the method returns true before it
                // finishes and errors inside it do not reach the caller; it uses a cloned session.
                if(roi.ComponentItems.Count > 0)
                {
                    var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                    Task.Factory.StartNew(() =>
                    {
                        // Availability is recalculated for every component's item, then, if the
                        // ledger is on, ledger entries are deleted per lot for lot or serial items
                        // and per bin otherwise.
                        InventoryThreadHelper.RecalcAvailWithParam((sessionClone), roi.ComponentItems.Select(i => (i).ItemRef.Id).ToArray());

                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            InventoryLedgerService _invService = new InventoryLedgerService(sessionClone);

                            foreach (var comp in roi.ComponentItems)
                            {
                                if (comp.ItemType.IsTrackQuantityType())
                                {
                                    foreach (var bin in comp.Bins)
                                    {
                                        if (comp.TrackLotOrSerial)
                                        {
                                            foreach (var lot in bin.LotOrSerials)
                                            {
                                                _invService.Delete(this, comp, lot);
                                            }
                                        }
                                        else
                                        {
                                            _invService.Delete(this, comp, bin);
                                        }

                                    }
                                }
                            }
                        }
                    });
                }                
            }
            catch
            {
                // Any failure rolls back the open transaction and rethrows the original exception.
                if (db.HasTransaction)
                {
                    db.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                // The connection this method opened is closed on success and on failure.
                DBFunc.HandleCloseConnection(db);
            }

            return true;
        }

        /// <summary>
        /// Builds a component for the line whose Id equals parentId from the item's data and adds
        /// it to that line in memory only; nothing is saved.
        /// </summary>
        public RepairOrderItemComponent AddRepairOrderItemComponent(int itemId, int parentId, decimal qty = 1, decimal? price = null)
        {
            RepairOrderItemComponent roiComp = new RepairOrderItemComponent();
            var roi = LineItems.FirstOrDefault(l => l.Id == parentId);

            PopulateRepairOrderItemComponent(roiComp, roi, itemId);

            // The requested quantity is stored as the estimate; the actual Quantity is left for
            // filling or saving.
            roiComp.EstQuantity = qty;
            // A given price overrides the item's price and the order totals are recalculated.
            if (price != null)
            {
                roiComp.Price = price.Value;
                Calculate();
            }
            // The component is added to the parent's list after it has been populated.
            roi.ComponentItems.Add(roiComp);

            return roiComp;
        }

        /// <summary>
        /// Fills a component toward the given quantity and returns the component's error code;
        /// non-tracked items return None after recording the quantity directly.
        /// </summary>
        public ErrorCodeEnum AttemptToFill(RepairOrderItemComponent roicomp, int locationId, decimal quantity)
        {
            // Items that do not track quantity need no bins, so a non-zero quantity is saved as
            // the component's Quantity through the generalQuantity path, and zero does nothing.
            if (!roicomp.ItemType.IsTrackQuantityType())
            {
                if (quantity != decimal.Zero)
                {
                    SaveRepairOrderItemComponent(roicomp, generalQuantity: quantity);
                }
                return ErrorCodeEnum.None;
            }

            // Tracked items let the component choose bins and lots at the given location.
            ErrorCodeEnum error = roicomp.AttemptToFill(AppSession, this, locationId, quantity, true);

            // Any bins the fill produced are saved even when the returned code is an error, and
            // the code is still passed back.
            if (roicomp.Bins != null && roicomp.Bins.Count > 0)
            {
                //save fillbins
                SaveFillBinsAndLots(roicomp);
            }

            return error;
        }

        /// <summary>
        /// Saves a component. When a connection is passed in, the caller owns its transaction and
        /// connection; otherwise this method opens, commits or rolls back, and closes its own.
        /// </summary>
        public RepairOrderItemComponent SaveRepairOrderItemComponent(RepairOrderItemComponent roiComp, DBConn db = null, decimal? generalQuantity = null, string[] excludedProperties = null)
        {
            bool externaldb = (db != null);
            if (db == null)
            {
                db = AppSession.GetDBContext();
            }

            RepairOrderItemComponentService service = new RepairOrderItemComponentService(AppSession);
            FillBinService fillService = new FillBinService(AppSession);
            FillLotOrSerialService fillLotService = new FillLotOrSerialService(AppSession);

            service.DB = db;
            service.ExcludeProperties = excludedProperties;

            fillService.DB = db;
            fillLotService.DB = db;

            List<FillBin> newList = new List<FillBin>();
            List<FillBin> deletedList = new List<FillBin>();

            // The parent line can be null if the component's ParentId is not among the loaded
            // lines; the zero-quantity branch then does nothing.
            RepairOrderLineItem roi = GetRepairOrderItem(roiComp);

            try
            {
                // Only a connection created here gets a transaction started by this method.
                if (!externaldb)
                {
                    db.OpenConnection();
                    db.StartTransaction();
                }

                int existingBinList = 0;

                // Non-tracked items take a given quantity as the component's Quantity with no bin
                // work.
                if (!roiComp.ItemType.IsTrackQuantityType() && generalQuantity != null)
                {
                    roiComp.Quantity = generalQuantity.Value; ;
                }
                else if (!roiComp.TrackLotOrSerial)
                {
                    // For tracked items without lot or serial, a positive quantity updates the
                    // single existing fill bin or creates the first one; with two or more existing
                    // bins none of them is touched.
                    if (generalQuantity != null && generalQuantity > 0)
                    {
                        // Counts the fill bins already stored for this component.
                        existingBinList = fillService.GetListCount(this, roiComp);
                        if (existingBinList == 1) //change quantity
                        {
                            //Attribute: grab existing fillline item from database and update that qty
                            List<FilterField> filterList = new List<FilterField>();

                            filterList.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = roiComp.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                            filterList.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)roiComp.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                            filterList.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = roiComp.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                            // The existing bin is found by document number, transaction type and
                            // item id, and its quantity is replaced.
                            FillBin fillBin = fillService.Load(filterList);

                            fillBin.Quantity = (decimal)generalQuantity;

                            //Validator: make sure bin has something in it to take out + service generalized validation fx
                            roiComp.VerifyQuantity(AppSession, this, fillBin, db);

                            //save fill bin
                            roiComp.SaveFillBin(AppSession, db, this, fillBin, null, false, true);

                            //for perpetual ledger mode
                            newList.Add(fillBin);
                        }
                        else if (existingBinList == 0)
                        {
                            existingBinList = 1;

                            //Builder: builds fill bins up
                            FillBin fillBin = new FillBin { BinRef = new EntityRef { Id = roiComp.DefaultBinId } };
                            // A new fill bin is placed in the component's DefaultBinId, which
                            // LoadItemsAndComponents sets from the line's location.
                            fillService.PopulateStructure(this, roiComp, fillBin);
                            //Attribute: sets values coming in
                            fillBin.Quantity = (decimal)generalQuantity;

                            //Validator: make sure bin has something in it to take out + service generalized validation fx
                            roiComp.VerifyQuantity(AppSession, this, fillBin, db);

                            //save fill bin
                            roiComp.SaveFillBin(AppSession, db, this, fillBin, null, false, true);

                            //for perpetual ledger mode
                            newList.Add(fillBin);
                        }
                    }
                    else if (generalQuantity != null && generalQuantity == 0 && roi != null)
                    {
                        // A quantity of zero deletes the component's fill bins, matched by
                        // document, type, item, parent line number and component line number; the
                        // loaded bins are kept so the ledger entries can be removed after commit.
                        List<FilterField> filterList = new List<FilterField>();

                        filterList.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = roiComp.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                        filterList.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)roiComp.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                        filterList.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = roiComp.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        filterList.Add(new FilterField { IsHidden = true, PropertyName = "Ref1", FilterValueArray = roi.LineNo.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        filterList.Add(new FilterField { IsHidden = true, PropertyName = "Ref2", FilterValueArray = roiComp.LineNo.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        deletedList.AddRange(fillService.List(filterList));

                        fillService.Delete(roiComp.ItemRef.Id, TranType, this.DocNo, roi.LineNo, roiComp.LineNo, 0);
                    }
                }


                // The in-memory bins are cleared before the component is prepared and saved; fill
                // rows were written above through the fill services.
                roiComp.Bins = null;
                roiComp.FixFillLineQuantities(TranType, false);
                roiComp.PrepareLineForSave(this);
                roiComp = service.Save(roiComp);
                // The header is saved on the same connection, so it joins the same transaction.
                CalculateAndSave(db);


                // Only a transaction this method started is committed here; with an external
                // connection the caller commits.
                if (!externaldb && db.HasTransaction)
                {
                    db.CommitTransaction();
                }

                // After the save the component is brought back to display form before it is
                // returned.
                roiComp.FixFillLineQuantities(TranType, false);
                roiComp.PrepareLineForDisplay(this);

                // Ledger work runs in an unawaited task on a cloned session once the save code has
                // run.
                var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(roiComp.ItemRef.Id, sessionClone);

                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        InventoryLedgerService _invService = new InventoryLedgerService(sessionClone);

                        // Tracked items record ledger entries for newly written bins or their lots
                        // and delete them for removed bins; non-tracked items are added to or
                        // removed from WIP on the parent line depending on whether Quantity is
                        // non-zero.
                        if (roiComp.ItemType.IsTrackQuantityType())
                        {
                            //for perpetual ledger mode
                            foreach (var fillBin in newList)
                            {
                                if (roiComp.TrackLotOrSerial)
                                {
                                    foreach (var fillLotOrSerial in fillBin.LotOrSerials)
                                    {
                                        _invService.Record(this, roiComp, fillLotOrSerial);
                                    }
                                }
                                else
                                {
                                    _invService.Record(this, roiComp, fillBin);
                                }
                            }

                            foreach (var dFill in deletedList)
                            {
                                if (roiComp.TrackLotOrSerial)
                                {
                                    foreach (var fillLotOrSerial in dFill.LotOrSerials)
                                    {
                                        _invService.Delete(this, roiComp, fillLotOrSerial);
                                    }
                                }
                                else
                                {
                                    _invService.Delete(this, roiComp, dFill);
                                }
                            }
                        }
                        else
                        {
                            if (roiComp.Quantity != decimal.Zero)
                            {
                                _invService.AddNonInventoryToWip(this, roiComp, roi.LineNo);
                            }
                            else
                            {
                                _invService.RemoveNonInventoryFromWip(this, roiComp, roi.LineNo);
                            }
                        }
                    }
                });
            }
            catch
            {
                //rollback transation if it isn't an external transaction
                if (!externaldb && db.HasTransaction)
                {
                    db.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                // An external connection is left open for its owner.
                if (!externaldb)
                {
                    DBFunc.HandleCloseConnection(db);
                }
            }

            return roiComp;
        }

        /// <summary>
        /// Deletes a component, renumbers later components of the same line in the database and in
        /// memory, and updates inventory after commit.
        /// </summary>
        public bool DeleteRepairOrderItemComponent(int compId)
        {
            // Read-only orders refuse the delete.
            if (IsReadOnly)
            {
                throw new Exception(Resources.ValidationErrors.DocIsReadOnly);
            }

            // The component is found across all lines, and its parent by ParentId.
            RepairOrderItemComponent roic = LineItems.SelectMany(c => c.ComponentItems).Where(i => i.Id == compId).FirstOrDefault();
            RepairOrderLineItem roi = LineItems.Where(i => i.Id == roic.ParentId).FirstOrDefault();

            // Components of a closed line cannot be deleted.
            if (roi.IsClosed)
            {
                throw new Exception(Resources.ValidationErrors.ROIClosed);
            }

            // The component's fill bins are loaded before the transaction, so the ledger step
            // after commit can delete entries for each bin or lot.
            DBConn db = AppSession.GetDBContext();
            RepairOrderItemComponentService service = new RepairOrderItemComponentService(AppSession);
            service.DB = db;

            //Grab all fill bins and copy to a list
            roic.GetAndPopulateFillBin(this, roi.LineNo, roic.LineNo, 0, AppSession, db);

            try
            {
                db.OpenConnection();
                db.StartTransaction();

                //decrement lines
                db.ExecNonQuery(string.Format("update tblRepairOrderItemComponent set ROICDisplayOrder=ROICDisplayOrder-1 where ROICROIID={0} and ROICDisplayOrder>{1}",
                                                    roi.Id, roic.LineNo));

                //adjust line numbers of lots
                var lotsSql = string.Format("UPDATE [tblItemLot] SET [ItemLotRefNo2] = [ItemLotRefNo2] - 1" +
                                            " WHERE [ItemLotTxnTypeID] = {0} AND [ItemLotSourceID] ={1}" +
                                            " AND [ItemLotRefNo1] = {2} and [ItemLotRefNo2]  > {3}", (Int32)this.TranType, DocNo, roi.LineNo, roic.LineNo);

                // Later components of this line move down by one in display order, and so does
                // their lot row position in ItemLotRefNo2 within the same ItemLotRefNo1; deleting
                // component 1 of 3 turns 2 and 3 into 1 and 2.
                db.ExecNonQuery(lotsSql);

                // The row is deleted before the in-memory list changes, so a rollback leaves
                // memory as it was.
                service.Delete(roic.Id);

                roi.ComponentItems.Remove(roic);

                // Mirrors the SQL renumbering for the parent's remaining components.
                foreach (var component in roi.ComponentItems)
                {
                    if (component.LineNo > roic.LineNo)
                    {
                        component.LineNo--;
                    }
                }

                // The header is saved inside the same transaction.
                CalculateAndSave(db);

                if (db.HasTransaction)
                {
                    db.CommitTransaction();
                }

                var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(roic.ItemRef.Id, sessionClone);

                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        InventoryLedgerService _invService = new InventoryLedgerService(sessionClone);

                        // After commit, tracked items have ledger entries deleted per lot or per
                        // bin; non-tracked items are removed from WIP on the parent line.
                        if (roic.ItemType.IsTrackQuantityType())
                        {
                            foreach (var fillBin in roic.Bins)
                            {
                                if (roic.TrackLotOrSerial)
                                {
                                    foreach (var fillLotOrSerial in fillBin.LotOrSerials)
                                    {
                                        _invService.Delete(this, roic, fillLotOrSerial);
                                    }
                                }
                                else
                                {
                                    _invService.Delete(this, roic, fillBin);
                                }
                            }
                        }
                        else
                        {
                            _invService.RemoveNonInventoryFromWip(this, roic, roi.LineNo);
                        }
                    }
                });
            }
            catch
            {
                // On failure the transaction is rolled back and the exception rethrown; the
                // connection is closed in both cases.
                if (db.HasTransaction)
                {
                    db.RollBackTransaction();
                }

                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }

            return true;
        }

        /// <summary>
        /// Fills each component's shortfall; roiId 0 means every line, any other value only the
        /// line with that Id.
        /// </summary>
        public bool Allocate(int roiId = 0, bool updateStatus = true)
        {
            // Allocation needs an approved or later status.
            if (!CanProcess)
            {
                throw new Exception(Resources.ValidationErrors.OrderNotApproved);
            }

            foreach (RepairOrderLineItem roi in LineItems.Where((r) => r.Id == roiId || roiId == 0))
            {
                foreach (RepairOrderItemComponent roicomp in roi.ComponentItems)
                {
                    // Shortfall is estimate minus actual: an estimate of 5 with 2 already filled
                    // tries to fill 3 at the line's location, and a zero or negative shortfall is
                    // skipped.
                    decimal diff = roicomp.EstQuantity - roicomp.Quantity;
                    if (diff > 0)
                    {
                        // The error code from each fill is not checked, and the method returns
                        // true in every case that reaches the end.
                        this.AttemptToFill(roicomp, roi.LocationRef.Id, diff);
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Saves the component's fill bins and lots in its own transaction, then recalculates
        /// availability and records the ledger on the calling thread instead of in a background
        /// task.
        /// </summary>
        void SaveFillBinsAndLots(RepairOrderItemComponent roiComponent)
        {
            var db = AppSession.GetDBContext();

            FillBinService fillService = new FillBinService(AppSession);
            fillService.DB = db;
            FillLotOrSerialService fillLotService = new FillLotOrSerialService(AppSession);
            fillLotService.DB = db; ;

            try
            {
                db.OpenConnection();
                db.StartTransaction();

                foreach (var fillBin in roiComponent.Bins)
                {
                    // Each bin is saved first, then its lots.
                    roiComponent.SaveFillBin(AppSession, db, this, fillBin, null, true, false);

                    if (fillBin.LotOrSerials != null)
                    {
                        foreach (var lotOrSerial in fillBin.LotOrSerials)
                        {
                            // Each lot is copied into a DocFillLotOrSerial for saving, and the new
                            // row id is copied back to the original lot.
                            var temp = new DocFillLotOrSerial();
                            ReflectionHelper.CopyCommonProperties(lotOrSerial, temp);
                            roiComponent.SaveFillLotOrSerial(AppSession, db, this, temp, null, true, false);
                            lotOrSerial.Id = temp.Id;
                        }
                    }
                }

                if (this.TranType == RecordTypeEnum.WorkOrder && GetRepairOrderItem(roiComponent) != null)
                {
                    DependencyService dependencyService = new DependencyService(AppSession);
                    dependencyService.DB = db;
                }


                // A deep copy of the bins is taken before they are cleared, so the ledger step
                // after commit still has them.
                var cloneList = roiComponent.DeepCloneFillBins(false);
                roiComponent.Bins = null;
                // The transaction is committed before availability and ledger work, so those steps
                // no longer roll back with it.
                if (db.HasTransaction)
                {
                    db.CommitTransaction();
                }

                var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                InventoryThreadHelper.RecalcAvailWithParam(roiComponent.ItemRef.Id, sessionClone);
                // When the ledger is on, entries are recorded from the copy per lot for lot or
                // serial items and per bin otherwise.
                if (InventoryThreadHelper.DoLedger(sessionClone))
                {
                    InventoryLedgerService _invService = new InventoryLedgerService(sessionClone);

                    foreach (var tempfillBin in cloneList)
                    {
                        if (roiComponent.TrackLotOrSerial)
                        {
                            foreach (FillLotOrSerial fillLotOrSerial in tempfillBin.LotOrSerials)
                            {
                                var temp = new DocFillLotOrSerial();
                                ReflectionHelper.CopyCommonProperties(fillLotOrSerial, temp);
                                _invService.Record(this, roiComponent, fillLotOrSerial);
                            }
                        }
                        else
                        {
                            _invService.Record(this, roiComponent, tempfillBin);
                        }
                    }
                }
            }
            catch
            {
                if (db.HasTransaction)
                {
                    db.RollBackTransaction();
                }

                throw;
            }
            finally
            {
                // The connection is closed on success and on failure.
                DBFunc.HandleCloseConnection(db);
            }
        }

        /// <summary>
        /// Returns the loaded line whose Id equals the component's ParentId, or null if none
        /// matches.
        /// </summary>
        internal RepairOrderLineItem GetRepairOrderItem(RepairOrderItemComponent roiComp)
        {
            return LineItems.FirstOrDefault(l => l.Id == roiComp.ParentId);
        }

        /// <summary>
        /// Fills a component from the item priced for this order's customer (0 when there is none)
        /// at the line's location; if no item loads, the component is left unchanged.
        /// </summary>
        void PopulateRepairOrderItemComponent(RepairOrderItemComponent roiComp, RepairOrderLineItem roi, int itemId)
        {
            RegularItemForSale item = new RegularItemForSale(AppSession, CustomerRef == null ? 0 : CustomerRef.Id, 1, 0, roi.LocationRef.Id, true);
            item.Load(itemId);
            // An item Id of 0 or below means nothing was found, so no fields are copied.
            if (item.Id > 0)
            {
                roiComp.ItemRef = new EntityRef { Id = item.Id, Name = item.FullName };
                roiComp.UomRef = item.UomRef;
                roiComp.UomConversionRate = 1;
                roiComp.StdCost = item.StdCost;
                roiComp.Price = item.Price;
                roiComp.Description = item.Description;
                roiComp.ParentId = roi.Id;
                roiComp.UomConversionRate = 1;

                // Custom fields are created for the component's table and the item's values copied
                // across between the two tables.
                CustomFieldDataService cfdService = new CustomFieldDataService(AppSession);
                roiComp.CustomFields = cfdService.SetupCustomFields(roiComp.CustomFieldTable);
                cfdService.ObjectCopyCustomFields(item.CustomFields, roiComp.CustomFields, item.CustomFieldTable, roiComp.CustomFieldTable);

                // The line number comes from the parent's current component count plus one, taken
                // before the component is added, so a line holding two components gives 3.
                roiComp.LineNo = Convert.ToInt16(roi.ComponentItems.Count + 1);
                roiComp.ItemType = item.Type;
                roiComp.TrackLotOrSerial = item.TrackLotOrSerial;
                roiComp.DefaultBinId = item.DefaultBinId;
                // The component is stamped with the repair-order type and this order's number.
                roiComp.TranType = RecordTypeEnum.RepairOrder;
                roiComp.DocNo = DocNo;
                roiComp.LineNo = Convert.ToInt16(roi.ComponentItems.Count + 1); ;
            }
        }

        /// <summary>
        /// Rebuilds the federal and state tax totals from each component's price and quantity, then
        /// from the shipping amount.
        /// </summary>
        void CalculateTaxes()
        {
            // Cleanup SalesTaxInfo
            FedSalesTaxInfo = new SalesTaxInfo();
            // Fresh objects drop totals from any earlier run.
            StateSalesTaxInfo = new SalesTaxInfo();

            FedSalesTaxInfo.TaxableAmount = 0;
            FedSalesTaxInfo.TaxAmount = 0;
            // Internal orders (no customer) end here with zero tax.
            if (IsInternal) { return; }

            SalesTaxCalcService service = new SalesTaxCalcService(AppSession);
            var isVatSystem = _isVatSystem;
            var useCustTaxCode = _useCustTaxCode;

            // The customer is loaded once, on the first call, and later calls reuse it.
            if (_customer == null)
            {
                _customer = new Customer(AppSession);
                _customer.Load(CustomerRef.Id, false);
                GetPrefs();
            }

            SalesTaxInfo[] info = null;

            // The discount's tax code is resolved once and applied to every line and to shipping.
            SalesTaxCode discSalesTaxCode = this.GetSalesTaxCode(DiscountSalesTaxCodeRef);
            var lines = GetTaxableLines();

            var lineTaxCodes = service.GetSalesTaxCodes("");
            // Components are inner-joined to the tax code list by their code id, with a null
            // reference treated as 0; a component whose id matches no listed code adds nothing.
            foreach (var a in lines.Join(lineTaxCodes, i => i.SalesTaxCodeRef == null ? 0 : i.SalesTaxCodeRef.Id, c => c.Id, (i, c) => new { i, c }))
            {

                // The effective code is chosen by the service from the VAT setting, the
                // customer-code preference, the customer's code and the line's code.
                var tempSalesTaxCode = service.GetSalesTaxCode(isVatSystem, useCustTaxCode, GetSalesTaxCode(_customer.SalesTaxCodeRef), a.c);
                
                // Uses the actual quantity, not the estimate: price 12.50 times quantity 4 gives a
                // line amount of 50.
                decimal lineAmount = a.i.Price * a.i.Quantity;

                info = service.CalcTargetSalesTax(isVatSystem, tempSalesTaxCode, lineAmount, DiscountRate, discSalesTaxCode, ItemSalesTaxRate);

                // Recalc SalesTaxInfo
                FedSalesTaxInfo.TaxableAmount += info[1].TaxableAmount;
                // The second entry of the result adds to the federal totals and the first to the
                // state totals.
                FedSalesTaxInfo.TaxAmount += info[1].TaxAmount;

                StateSalesTaxInfo.TaxableAmount += info[0].TaxableAmount;
                StateSalesTaxInfo.TaxAmount += info[0].TaxAmount;
            }

            // Calculate for ShipMethod
            if (ShipMethodRef != null)
            {
                // Shipping has no line tax code and is taxed with a discount rate of 0.
                SalesTaxCode lineTaxCode = null;
                var tempSalesTaxCode = service.GetSalesTaxCode(isVatSystem, useCustTaxCode, GetSalesTaxCode(_customer.SalesTaxCodeRef), lineTaxCode);

                info = service.CalcTargetSalesTax(isVatSystem, tempSalesTaxCode, ShipAmount, 0, discSalesTaxCode, ItemSalesTaxRate);

                // Recalc SalesTaxInfo
                FedSalesTaxInfo.TaxableAmount += info[1].TaxableAmount;
                FedSalesTaxInfo.TaxAmount += info[1].TaxAmount;

                StateSalesTaxInfo.TaxableAmount += info[0].TaxableAmount;
                StateSalesTaxInfo.TaxAmount += info[0].TaxAmount;
            }
        }

        /// <summary>
        /// Flattens all components of all lines with no filtering; every component is a candidate
        /// for tax.
        /// </summary>
        List<RepairOrderItemComponent> GetTaxableLines()
        {
            List<RepairOrderItemComponent> ret = new List<RepairOrderItemComponent>();

            foreach (var line in LineItems)
            {
                ret.AddRange(line.ComponentItems);
            }

            return ret;
        }

        /// <summary>
        /// Loads the order's lines by document number, then each line's components, and optionally
        /// their fill bins and lots.
        /// </summary>
        internal void LoadItemsAndComponents(bool withFillBins)
        {

            RepairOrderLineItemService _roiService = new RepairOrderLineItemService(AppSession);

            // Line Items are composed of 2 objects
            var filterList = new List<FilterField>();
            filterList.Add(new FilterField { IsHidden = true, FieldName = "ROIROID", FilterValueArray = DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
            // Lines are filtered only on ROIROID.
            LineItems = _roiService.List(filterList);

            // The ordering only affects the loop; LineItems keeps the order the service returned.
            foreach (var lineItem in LineItems.OrderBy((i) => i.Id))
            {
                // One filter list is reused, cleared for each line's component query.
                filterList.Clear();
                filterList.Add(new FilterField { IsHidden = true, FieldName = "ROICROIID", FilterValueArray = lineItem.Id.ToString(), FieldType = DataTypeEnum.ncInt });

                RepairOrderItemComponentService _roicService = new RepairOrderItemComponentService(AppSession);

                lineItem.ComponentItems = _roicService.List(filterList);
                foreach (var comp in lineItem.ComponentItems.OrderBy((c) => c.LineNo))
                {
                    // Each component is prepared for display and stamped with this order's number
                    // and type.
                    comp.FixFillLineQuantities(TranType, true);
                    comp.PrepareLineForDisplay(this);
                    comp.DocNo = DocNo;
                    comp.TranType = TranType;
                    // Tracked components get the item's default bin at the line's location, which
                    // SaveRepairOrderItemComponent uses when it creates the first fill bin.
                    if ((comp.ItemType).IsTrackQuantityType())
                    {
                        ItemHasQuantityService _itemInvService = new ItemHasQuantityService(AppSession);
                        comp.DefaultBinId = _itemInvService.GetDefaultBinId(comp.ItemRef.Id, lineItem.LocationRef.Id);
                    }
                }
            }

            // All fill bins and lots for the document are listed once, then handed to each
            // component with a factor that depends on the transaction type.
            if (withFillBins)
            {
                FillBinService _fillBinService = new FillBinService(AppSession);
                FillLotOrSerialService _fillLotOrSerialService = new FillLotOrSerialService(AppSession);

                var factor = ConversionsHelper.GetFillBinFactor(TranType, false);

                var fillBins = _fillBinService.List(TranType, DocNo);
                var fillLots = _fillLotOrSerialService.List(TranType, DocNo);

                foreach (var ROI in LineItems)
                {
                    foreach (var item in ROI.ComponentItems)
                    {
                        item.PopulateLineItemFillBin(fillBins, fillLots, factor, ROI);
                    }
                }
            }
        }

        /// <summary>
        /// Reopens lines after a status move away from a received or later status, or reopens only
        /// the given line when one is passed.
        /// </summary>
        internal void ReopenROIfNecessary(DBConn db, RepairOrderLineItem passedIn = null)
        {
            if (_docWasReopened || passedIn != null)
            {
                List<RepairOrderLineItem> toReopen = new List<RepairOrderLineItem> { };
                foreach (var roi in LineItems)
                {
                    // Without a given line it reopens lines of the ReturnAndRepairForCustomer type
                    // and closed lines that have no linked cash sale or sales order; with one,
                    // only the line whose Id matches.
                    if ((passedIn == null && (roi.RepairType == RepairTypeEnum.ReturnAndRepairForCustomer || (roi.IsClosed && !GetHasClosingDocuments(roi)))) || (passedIn != null && roi.Id == passedIn.Id))
                    {
                        // Close and receive dates are cleared in memory and in the row through the
                        // caller's connection.
                        roi.ClosedDate = null;
                        roi.ReceivedDate = null;
                        toReopen.Add(roi);


                        var sql = string.Format(@"UPDATE tblRepairOrderItem SET ROICloseDate = NULL, ROIReceivedDate = NULL" +
                            @" WHERE tblRepairOrderItem.ROIID = {0} ", roi.Id);

                        db.ExecNonQuery(sql);
                    }
                }

                var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());

                // After the loop, a background task on a cloned session reopens each line in the
                // ledger when the ledger is on, and recalculates availability for its tracked
                // items.
                Task.Factory.StartNew(() =>
                {
                    InventoryLedgerService _invService = new InventoryLedgerService(sessionClone);
                    foreach (var roi in toReopen)
                    {
                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            _invService.ReopenRepairOrderItem(this, roi);
                        }

                        InventoryThreadHelper.RecalcAvailWithParam(sessionClone,
                                                                roi.ComponentItems.Where(l => l.ItemType.IsTrackQuantityType()).Select(l => l.ItemRef.Id).ToArray());

                    }
                });


                // The flag is cleared even when the call was made for a given line.
                _docWasReopened = false;
            }
        }

        /// <summary>
        /// Closes lines after a move to Closed, then derives the order's posting and closed dates
        /// from the lines.
        /// </summary>
        internal void CloseROIfNecessary(DBConn db)
        {
            if (_docWasClosed)
            {
                foreach (var roi in LineItems)
                {
                    // The lines it closes are those still open and every
                    // ReturnAndRepairForCustomer line, even one already closed.
                    if (roi.RepairType == RepairTypeEnum.ReturnAndRepairForCustomer || !roi.IsClosed)
                    {
                        CloseROI(roi, db);
                    }
                }
                _docWasClosed = false;
            }

            // The posting date is the latest line close date once every line has one: close dates
            // on the 3rd and 10th give the 10th. With no lines the check passes and Max of the
            // empty nullable sequence gives null.
            if (LineItems.Where(roi => !roi.ClosedDate.HasValue).Count() == 0)
            {
                PostingDate = LineItems.Max(d => d.ClosedDate);
            }
            else
            {
                // Any line without a close date leaves the order unposted.
                PostingDate = null;
            }
            ClosedDate = PostingDate;
        }

        /// <summary>
        /// True when the line has a linked cash sale or sales order.
        /// </summary>
        internal bool GetHasClosingDocuments(RepairOrderLineItem ROI)
        {
            RepairOrderLineItemLinkedDocService _roiLinkedService = new RepairOrderLineItemLinkedDocService(AppSession);

            var fl = new List<FilterField>();

            fl.Add(new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = string.Format("{0},{1}", (Int32)RecordTypeEnum.CashSale, (int)RecordTypeEnum.SalesOrder), Operator = FilterOpEnum.ncIn, FieldType = DataTypeEnum.ncInt });
            fl.Add(new FilterField { IsHidden = true, PropertyName = "RepairOrderLineRef.Id", FilterValueArray = ROI.Id.ToString(), FieldType = DataTypeEnum.ncInt });

            return _roiLinkedService.List(fl).Count != 0;
        }

        /// <summary>
        /// When the void flag is set, it removes lot rows, zeroes actual component quantities,
        /// stamps close dates and zeroes fills in memory; ledger and WIP cleanup runs in the
        /// background when updateLedger is true.
        /// </summary>
        internal void VoidIfNecessary(DBConn db, bool updateLedger = true)
        {
            if (_docWasVoided)
            {
                // All lot rows of this order go, matched by transaction type and document number.
                db.ExecNonQuery(string.Format("DELETE FROM [tblItemLot] WHERE [ItemLotTxnTypeID] = {0} and [ItemLotSourceID] = {1}",
                                    (Int32)TranType, DocNo));

                // In this template {0} is the transaction type and {1} the document number, the
                // reverse of the statements around it.
                string sql = "UPDATE tblRepairOrderItemComponent SET ROICActQty = 0 " +
                                " FROM tblRepairOrderItem INNER JOIN " +
                                " tblRepairOrderItemComponent ON tblRepairOrderItem.ROIID = tblRepairOrderItemComponent.ROICROIID " +
                                " WHERE tblRepairOrderItem.ROIROID = {1} AND tblRepairOrderItem.ROIROTranTypeID = {0}";

                db.ExecNonQuery(string.Format(sql, (Int32)TranType, DocNo));

                // Lines are given the user's current date as close date only where the inner join
                // finds a matching RMA type row.
                sql = string.Format(" UPDATE tblRepairOrderItem SET ROICloseDate = {0}" +
                                      " FROM  tblRepairOrderItem INNER JOIN tblRMAType ON tblRepairOrderItem.ROIRMATypeID = tblRMAType.ID " +
                                    " WHERE tblRepairOrderItem.ROIROID = {1} AND tblRepairOrderItem.ROIROTranTypeID = {2} ",
                                    DBFunc.FixDate(AppSession.GetUserCurrentDateTime()), DocNo, (Int32)TranType);

                db.ExecNonQuery(sql);

                //We want to all items in the doc, regardless of tracking, so we can do updates to the ledger if they're not tracked
                //or purge the lines if they are tracked.
                var items = LineItems.SelectMany(g => g.ComponentItems);


                // Tracked components are copied with deep-cloned bins before quantities are
                // zeroed, so the ledger deletes see the bins and lots as they were.
                List<RepairOrderItemComponent> itemClones = new List<RepairOrderItemComponent>();

                foreach (RepairOrderItemComponent component in items.Where(i=> i.ItemType.IsTrackQuantityType()))
                {
                    //Done for ledger so it's valid both before and after the removal of lot info etc
                    RepairOrderItemComponent temp = new RepairOrderItemComponent();
                    ReflectionHelper.CopyCommonProperties(component, temp);
                    temp.Bins = component.DeepCloneFillBins(false);
                    itemClones.Add(temp);
                }

                // In-memory quantities are zeroed: per lot for lot or serial items, per bin for
                // other tracked items, and on the component itself for non-tracked ones.
                foreach (RepairOrderItemComponent component in items)
                {
                    if (component.ItemType.IsTrackQuantityType())
                    {
                        foreach (FillBin fill in component.Bins)
                        {
                            if (component.TrackLotOrSerial)
                            {
                                foreach (FillLotOrSerial lot in fill.LotOrSerials)
                                {
                                    lot.Quantity = decimal.Zero;
                                }
                            }
                            else
                            {
                                fill.Quantity = decimal.Zero;
                            }
                        }
                    }
                    else
                    {
                        component.Quantity = decimal.Zero;
                    }
                }

                if (updateLedger)
                {
                    var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                    Task.Factory.StartNew(() =>
                    {
                        // Availability is recalculated for every component's item; ledger deletes
                        // use the clones, and WIP rows are removed for each line number.
                        InventoryThreadHelper.RecalcAvailWithParam(sessionClone, items.Select(l => l.ItemRef.Id).ToArray());
                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {

                            InventoryLedgerService _invService = new InventoryLedgerService(sessionClone);

                            foreach (RepairOrderItemComponent roic in itemClones)
                            {
                                foreach (FillBin fill in roic.Bins)
                                {
                                    if (roic.TrackLotOrSerial)
                                    {
                                        foreach (FillLotOrSerial lot in fill.LotOrSerials)
                                        {
                                            _invService.Delete(this, roic, lot);
                                        }
                                    }
                                    else
                                    {
                                        _invService.Delete(this, roic, fill);
                                    }
                                }
                            }
                            WipService _wipService = new WipService(sessionClone);

                            foreach (RepairOrderLineItem roi in LineItems)
                            {
                                _wipService.Delete(this.DocNo, this.TranType, roi.LineNo);
                            }
                        }
                    });
                }

                // The flag is cleared so a later call does nothing until it is set again.
                _docWasVoided = false;
            }
        }

        /// <summary>
        /// Internal orders can always close; otherwise every line must be of the
        /// ReturnAndRepairForCustomer type or have a received date, and an order with no lines
        /// passes.
        /// </summary>
        internal bool GetIsClosable()
        {
            if (IsInternal) { return true; }
            return LineItems.Where(r => r.RepairType != RepairTypeEnum.ReturnAndRepairForCustomer && r.ReceivedDate == null).Count() == 0;
        }

        /// <summary>
        /// Closes one line at the posting date and optionally updates the ledger; without a
        /// connection it gets one from the session.
        /// </summary>
        internal void CloseROI(RepairOrderLineItem ROI, DBConn db = null, bool updateLedger = true)
        {
            if (db == null)
            {
                db = AppSession.GetDBContext();
            }

            RepairOrderLineItemService service = new RepairOrderLineItemService(AppSession);
            service.DB = db;

            try
            {
                // The close date comes from the posting-date helper for this order, and missing
                // received and return dates default to that close date.
                DateIntervalInfo dateIntervalInfo = new DateIntervalInfo(AppSession);
                //Set the closeDate
                ROI.ClosedDate = dateIntervalInfo.GetPostingDate(this);
                //The component is considered received now if not received already (because the material could have been shipped weeks ago for example)
                if (ROI.ReceivedDate== null) { ROI.ReceivedDate = ROI.ClosedDate; }
                //The component is considered returned now if not returned already (because the material could have been shipped weeks ago for example)
                if (ROI.ReturnDate == null) { ROI.ReturnDate = ROI.ClosedDate; }

                // Only the three date fields are written, by name, through UpdateMultiple.
                var fieldValues = new Dictionary<string, object>();
                fieldValues.Add(nameof(ROI.ClosedDate), ROI.ClosedDate);
                fieldValues.Add(nameof(ROI.ReceivedDate), ROI.ReceivedDate);
                fieldValues.Add(nameof(ROI.ReturnDate), ROI.ReturnDate);

                service.UpdateMultiple(ROI.Id, fieldValues);

                if (updateLedger)
                {
                    CloseROIInLedger(ROI);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The finally block passes the connection to HandleCloseConnection, whether it
                // came from the caller or from the session.
                DBFunc.HandleCloseConnection(db);
            }
        }

        /// <summary>
        /// Runs in an unawaited task on a cloned session: closes the line's WIP when the ledger is
        /// on, then recalculates availability for its tracked items.
        /// </summary>
        internal void CloseROIInLedger(RepairOrderLineItem ROI)
        {
            //Update InventoryLog for Closing Dates 
            var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());

            Task.Factory.StartNew(() =>
            {
                if (InventoryThreadHelper.DoLedger(sessionClone))
                {
                    WipService _wipService = new WipService(sessionClone);
                    _wipService.CloseRepairOrderItem(this, ROI);
                }
                InventoryThreadHelper.RecalcAvailWithParam(sessionClone,
                            ROI.ComponentItems.Where(z => z.ItemType.IsTrackQuantityType()).Select(l => l.ItemRef.Id).ToArray());

            });
        }

        /// <summary>
        /// Calls no Calculate itself; it saves the order through RepairOrderService on the given
        /// connection, so the save takes part in that connection's work.
        /// </summary>
        internal void CalculateAndSave(DBConn db)
        {
            RepairOrderService _orderService = new RepairOrderService(AppSession);
            _orderService.DB = db;
            _orderService.Save((this));
        }
    }
}
