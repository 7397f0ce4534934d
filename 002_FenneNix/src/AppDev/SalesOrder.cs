/*
 * A sales order record that fills in customer-driven defaults and works out payment and fill
 * state. It also gathers the unfilled ship-to quantities for one document and promise date.
 * Setting the customer on a loaded record copies credit hold, shipping instructions, the
 * partial-shipment rule and notes from the customer and from company preferences. The read-only,
 * processable and payment-pending flags are computed from status, line items, terms and amounts.
 * GetItemShipToCombos flattens regular, style, kit and configured BOM lines into combos. Kit lines
 * join in only when CanShip is set, which a company preference may first have recomputed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using FenneNix.Resources;

namespace FenneNix
{
    public class SalesOrder : SalesOrderBase
    {
        /// <summary>
        /// Both constructors make partial shipment the starting default; the customer setter may
        /// change it later.
        /// </summary>
        public SalesOrder(SessionInfo session)
            : base(session, RecordTypeEnum.SalesOrder)
        {
            AllowShipPartial = true;
            TranType = RecordTypeEnum.SalesOrder;
        }

        /// <summary>
        /// Passes a null session to the base, so members that use AppSession need a session-bearing
        /// instance.
        /// </summary>
        public SalesOrder()
            : base(null, RecordTypeEnum.SalesOrder)
        {
            AllowShipPartial = true;
            TranType = RecordTypeEnum.SalesOrder;
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCDisplayOrder(Order=1)]
        [NCJoinField (TableName = "Customer", ForeignKey = "SOCustomerID", PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Customer)]
        public override EntityRef CustomerRef
        {
            get { return base.CustomerRef; }
            set
            {
                base.CustomerRef = value;
                // Defaults are copied only when IsLoaded is true; otherwise only the reference
                // changes.
                if (IsLoaded)
                {
                    // Company preferences are fetched once, on first need, and reused by the
                    // lookups below.
                    if (_prefs == null) GetPrefs();
                    // The cast assumes the base setter left a Customer in _customer.
                    Customer customer = (Customer)_customer;
                    IsCreditHold = customer.OnCreditHold;
                    ShippingInstructions = customer.ShippingInstructions;
                    // The customer's own setting wins; any value other than Allow or
                    // MustShipComplete falls back to the company DoNotAllowBO preference (default
                    // false), inverted, so a true preference turns partial shipment off.
                    if (customer.AllowShipPartial == AllowShipPartialEnum.Allow) AllowShipPartial = true;
                    else if (customer.AllowShipPartial == AllowShipPartialEnum.MustShipComplete) AllowShipPartial = false;
                    else AllowShipPartial = _prefService.GetPrefValue(_prefs, "DoNotAllowBO", typeof(bool), false) ? false : true;
                    // The preference (default 0) picks where the customer note goes: 0 to
                    // InternalNotes, 1 to Memo, any other value copies nothing.
                    dynamic q;
                    q = _prefService.GetPrefValue(_prefs, "CopyCustomerNotesToMemo", typeof(int), 0);
                    if (q == 0) InternalNotes = _customer.Note;
                    if (q == 1) Memo = _customer.Note;
                }
            }
        }

        [NCColumn (Name = "SOPaymentAmount")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [UIHint("NegativeAmount")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal PaidAmount { get; set; }

        [NCColumn(Name = "SOIsCreditHold")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromRole]
        [NCReadOnly]
        public bool IsCreditHold { get; set; }

        [NCColumn(Name = "SOAllowBackOrder")]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool AllowShipPartial { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOInternalShippingInstructions")]
        [UIHint("TextArea")]
        public string ShippingInstructions { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal BalanceAmount
        {
            // Computed on each read and never stored; for example a total of 100.00 with 40.00
            // paid gives 60.00.
            get { return TotalAmount - PaidAmount; }
        }

        [NCColumn("SOShippedStatus")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public FilledStatusEnum FilledStatus { get; set; }

        [NCColumn(Name = "SOApproved")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsApproved { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override bool IsReadOnly
        {
            // Any status ordered at or after Completed locks the record; the setter ignores
            // assignments.
            get { return StatusType >= (StatusTypeEnum)RecordStatusEnum.Completed; }
            set { }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override bool CanProcess
        {
            get
            {
                // Needs a status at or after Completed and at least one line item; an order with
                // no lines never qualifies.
                return StatusType >= (StatusTypeEnum)RecordStatusEnum.Completed && LineItems.Count > 0;
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        internal bool IsPaymentPending
        {
            get
            {
                // Rounding to cents ignores tiny remainders. Example: total 100.00 and paid 99.996
                // leave 0.004, which rounds to 0.00, so prepaid-in-full terms are not pending.
                // Under the deposit terms, paid 0.004 still counts as nothing paid.
                return (TermType == TermPayTypeEnum.PaidInFullUponOrdering && Math.Round(BalanceAmount, 2) != Decimal.Zero) ||
                    (TermType == TermPayTypeEnum.PaymentUponOrderingPaidInFullUponShipping && Math.Round(PaidAmount, 2) == Decimal.Zero);
            }
        }

        /// <summary>
        /// Every branch keeps only uncleared lines with unfilled quantity whose DocNo and
        /// PromiseDate match sotoFill. The combo quantity is each ship-to's unfilled quantity.
        /// </summary>
        internal List<LineItemShipToCombo> GetItemShipToCombos(OrderToFill sotoFill, EntityRef location)
        {
            List<LineItemShipToCombo> combos = new List<LineItemShipToCombo>();
            // non-kit line item select results
            combos.AddRange(
                LineItems.OfType<RegularSalesOrderLineItem>()
                .SelectMany(i => i.Dates, (i, d) => new { i = i, d = d })
                .SelectMany(a => a.d.ShipTos, (a, st) => new { a = a, st = st })
                .Where(a => !a.a.i.IsCleared && a.a.d.QuantityUnfilled > 0 && a.a.i.DocNo == sotoFill.DocNo && a.a.d.PromiseDate == sotoFill.PromiseDate)
                .Select(a => new LineItemShipToCombo { Line = a.a.i, ShipTo = new LineItemShipTo { ShipToRef = a.st.ShipToRef, PromiseDate = a.a.d.PromiseDate, Quantity = a.st.QuantityUnfilled } }));
            // style line item select results
            combos.AddRange(
                LineItems.OfType<StyleSalesOrderLineItem>()
                .SelectMany(s => s.Selections, (s, i) => new { s = s, i = i })
                .SelectMany(a => a.i.Dates, (a, d) => new { a = a, d = d })
                .SelectMany(a => a.d.ShipTos, (a, st) => new { a = a, st = st })
                .Where(a => !a.a.a.i.IsCleared && a.a.d.QuantityUnfilled > 0 && a.a.a.i.DocNo == sotoFill.DocNo && a.a.d.PromiseDate == sotoFill.PromiseDate)
                .Select(a => new LineItemShipToCombo { Line = a.a.a.i, ShipTo = new LineItemShipTo { ShipToRef = a.st.ShipToRef, PromiseDate = a.a.d.PromiseDate, Quantity = a.st.QuantityUnfilled } }));
            CompanyPrefService pService = new CompanyPrefService(AppSession);
            // When the preference is off, kit lines keep whatever CanShip value they already had.
            dynamic denyPartialKit = pService.GetPrefValue("ShipDocKitsDenyPartial", typeof(bool), false);
            if (denyPartialKit)
            {
                // Set line item CanShip property for all kit line items
                InventoryService invService = new InventoryService(AppSession);
                // The check uses the given location and the fill's promise date.
                foreach (KitSalesOrderLineItem line in LineItems.OfType<KitSalesOrderLineItem>())
                    invService.CanShip(line, location, sotoFill.PromiseDate);
            }
            // kit line item select results
            var kitShipTos = from i in LineItems.OfType<KitSalesOrderLineItem>()
                             from d in i.Dates
                             from st in d.ShipTos
                             from l in st.OrderLinkShipTos
                             where i.CanShip
                             select new { DocNo, d.PromiseDate, l.LineNo, l.QuantityUnfilled, l.AddressId };
            // Kit selections are matched to order-link ship-tos by LineNo. Quantity and the
            // ship-to address come from the link, and the address is wrapped in a new EntityRef
            // built from AddressId. The query above is deferred, so it reads CanShip only here,
            // after the loop.
            combos.AddRange(
                LineItems.OfType<KitSalesOrderLineItem>()
                .SelectMany(s => s.Selections, (s, i) => new { s = s, i = i })
                .Join(kitShipTos, a => a.i.LineNo, d => d.LineNo, (a, d) => new { a = a, d = d })
                .Where(a => !a.a.i.IsCleared && a.d.QuantityUnfilled > 0 && a.a.i.DocNo == sotoFill.DocNo && a.d.PromiseDate == sotoFill.PromiseDate)
                .Select(a => new LineItemShipToCombo { Line = a.a.i, ShipTo = new LineItemShipTo { ShipToRef = new EntityRef() { Id = a.d.AddressId }, PromiseDate = a.d.PromiseDate, Quantity = a.d.QuantityUnfilled } }));
            // Configured BOM lines contribute only their unlinked selections.
            combos.AddRange(LineItems.OfType<ConfigBOMSalesOrderLineItem>()
                .SelectMany(s => s.UnlinkedSelections, (s, i) => new { s = s, i = i })
                .SelectMany(a => a.i.Dates, (a, d) => new { a = a, d = d })
                .SelectMany(a => a.d.ShipTos, (a, st) => new { a = a, st = st })
                .Where(a => !a.a.a.i.IsCleared && a.a.d.QuantityUnfilled > 0 && a.a.a.i.DocNo == sotoFill.DocNo && a.a.d.PromiseDate == sotoFill.PromiseDate)
                .Select(a => new LineItemShipToCombo { Line = a.a.a.i, ShipTo = new LineItemShipTo { ShipToRef = a.st.ShipToRef, PromiseDate = a.a.d.PromiseDate, Quantity = a.st.QuantityUnfilled } }));
            // Combos come back grouped as regular, style, kit, then configured BOM, and the list
            // may be empty.
            return combos;
        }
    }
}
