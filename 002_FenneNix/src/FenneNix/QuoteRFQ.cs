/*
 * Models a request-for-quotes document as a purchase-order-style record whose type tag is
 * QuoteRFQ. Both constructors run the same initialization, so every new instance starts approved,
 * at revision 1, with an empty line list and empty vendor, bill-address and record-info
 * references. StatusRef and BillAddressRef are re-declared only to attach their join metadata.
 * Line items are not loaded with the header; LoadItems fills them later and needs AppSession,
 * DocNo and ExchangeRate already set, as QuoteRFQService.LoadAll arranges.
 */
using System;
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;
//CQ28626

namespace FenneNix
{
    public class QuoteRFQ : PurchaseOrderBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public QuoteRFQ(SessionInfo session)
            : base(session)
        {
            InitializeInstance();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public QuoteRFQ() : base()
        {
            InitializeInstance();
        }

        private void InitializeInstance()
        {
            TranType = RecordTypeEnum.QuoteRFQ;
            IsApproved = true;
            LineItems = new System.Collections.Generic.List<LineItem>();
            VendorRef = new EntityRef();
            BillAddressRef = new EntityRef();
            RecordInfo = new RecordInfoDetail();
            Revision = 1;
        }

        /// <summary>
        /// StatusRef property
        /// </summary>
        [Display(ResourceType = (typeof(PropertyNames)))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = (typeof(ValidationErrors)), ErrorMessageResourceName = "Required")]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID",
                PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public override EntityRef StatusRef { get => base.StatusRef; set => base.StatusRef = value; }

        /// <summary>
        /// BillAddressRef property: a request for quotes names no pay-to address (QuoteRFQService.CreateFromSalesOrderBase), so it is
        /// listed and loaded without one
        /// </summary>
        [Display(ResourceType = (typeof(PropertyNames)))]
        [NCParedJoinField(TableName = "tblVendorAddresses", ForeignKey = "POPayToId", PrimaryKey = "SeqNo", PrimaryName = "AddTitle", Type = JoinTypeEnum.Left,
                SourceForeignKey = "POVendorID", SourcePrimaryKey = "VendorID", RecordType = RecordTypeEnum.VendorAddress)]
        public override EntityRef BillAddressRef { get => base.BillAddressRef; set => base.BillAddressRef = value; }

        /// <summary>
        /// Each call appends the rows again rather than replacing LineItems, so it is meant to run
        /// once per loaded document.
        /// </summary>
        internal void LoadItems()
        {
            var service = new QuoteRFQItemService(AppSession);
            // Passing DocNo as poid selects the by-quote branch of List, and this document's
            // ExchangeRate is used to convert costs and prices for display.
            LineItems.AddRange(service.List(this.ExchangeRate, DocNo));
        }
    }
}
