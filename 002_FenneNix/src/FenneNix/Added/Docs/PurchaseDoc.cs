using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace FenneNix
{
    /// <summary>
    /// Base of the purchasing documents (purchase orders, RFQ quotes, receivers, vendor returns): the header
    /// every one of them shares, the session it was loaded with, and the exchange-rate bookkeeping the
    /// services use when the rate of a saved document changes. The purchasing counterpart of SalesDoc.
    /// </summary>
    public abstract class PurchaseDoc : IDoc
    {
        protected SessionInfo _session;
        internal decimal? _oldExchangeRate;
        private decimal _exchangeRate;

        public PurchaseDoc(SessionInfo session, RecordTypeEnum tranType)
        {
            _session = session;
            TranType = tranType;
            Initialize();
        }

        public PurchaseDoc()
        {
            Initialize();
        }

        private void Initialize()
        {
            _exchangeRate = decimal.One;
            RecordInfo = new RecordInfoDetail();
            Revision = 1;
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [JsonIgnore]
        public SessionInfo AppSession
        {
            get { return _session; }
            set { _session = value; }
        }

        public virtual RecordInfoDetail RecordInfo { get; set; }

        public virtual int DocNo { get; set; }

        public virtual RecordTypeEnum TranType { get; set; }

        public virtual DateTime Date { get; set; }

        public virtual EntityRef VendorRef { get; set; }

        public virtual EntityRef LocationRef { get; set; }

        public virtual EntityRef ClassRef { get; set; }

        public virtual EntityRef CurrencyRef { get; set; }

        public virtual EntityRef BillAddressRef { get; set; }

        public virtual EntityRef TermRef { get; set; }

        /// <summary>Rate of the document's currency; a change on a loaded document keeps the old rate so the
        /// service can convert the stored amounts (UpdateExhcnageRateIfNecessary).</summary>
        public virtual decimal ExchangeRate
        {
            get { return _exchangeRate; }
            set
            {
                if (IsLoaded && value != _exchangeRate)
                {
                    _oldExchangeRate = _exchangeRate;
                }
                _exchangeRate = value;
            }
        }

        public virtual decimal TotalAmount { get; set; }

        public virtual string Memo { get; set; }

        public virtual string InternalNotes { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [NCExcludeFromRole]
        public bool IsNew { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [NCExcludeFromRole]
        public bool IsLoaded
        {
            get { return _session != null; }
        }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public virtual bool IsReadOnly { get; set; }

        public List<CustomFieldData> CustomFields { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public virtual string CustomFieldTable { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public virtual EntityRef StatusRef { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public virtual StatusTypeEnum StatusType { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public virtual bool CanProcess
        {
            get { return !IsReadOnly; }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public virtual bool ReloadItems
        {
            get { return _oldExchangeRate.HasValue; }
        }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public virtual short Revision { get; set; }

        /// <summary>A new rate chosen for a loaded document (null: unchanged); the stored amounts follow on the save.</summary>
        public void SetExchangeRateChanged(decimal? exchangeRate)
        {
            if (exchangeRate.HasValue)
                ExchangeRate = exchangeRate.Value;
        }

        /// <summary>The header amounts from the document's currency to home currency, before a save.</summary>
        public void PrepareDocForSave()
        {
            ConversionsHelper.PrepareDocForSave(this);
        }

        /// <summary>The header amounts from home currency to the document's currency, after a load or save.</summary>
        public void PrepareDocForDisplay()
        {
            ConversionsHelper.PrepareDocForDisplay(this);
        }
    }
}
