using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    internal class ItemAndSalesTaxCode
    {
        /// <summary>
        /// Item Id of the item.
        /// </summary>
        internal int ItemId { get; set; }

        /// <summary>
        /// Sales Tax Id of the item.
        /// </summary>
        internal int SalesTaxCodeId { get; set; }

        /// <summary>
        /// Item type Id for the item.
        /// </summary>
        internal short ItemTypeId { get; set; }

        /// <summary>
        /// Selection Id of the item
        /// </summary>
        internal int SelectionId { get; set; }
    }

    /// <summary>
    /// AccountingObjects:  SalesTaxCode
    /// </summary>
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class SalesTaxCode : AOSimpleSyncedEntity
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SalesTaxCode()
        {
            // Every new code starts as StateOnly, including the blank codes that GetSalesTaxCode
            // makes for null inputs and the blank one that GetSalesTaxCodes appends.
            Type = SalesTaxTypeEnum.StateOnly;
        }

        /// <summary>
        /// Unique identifier
        /// </summary>
        [NCColumn(Name = "NCSalesTaxCodeID")]
        public override int Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }


        /// <summary>
        /// Unique Name
        /// </summary>
        [NCColumn(Name = "Name")]
        [Required]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [NCColumn(Name = "Desc")]
        public string Description { get; set; }

        /// <summary>
        /// Is the code taxable
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsTaxable { get; set; }

        /// <summary>
        /// Sales Tax Type
        /// </summary>
        [NCColumn(Name = "SalesTaxTypeID")]
        public SalesTaxTypeEnum Type { get; set; }

        /// <summary>
        /// First sales tax rate
        /// </summary>
        public decimal Tax1Rate { get; set; }

        /// <summary>
        /// Second sales tax rate
        /// </summary>
        public decimal Tax2Rate { get; set; }

        /// <summary>
        /// Is Tax1Exempt
        /// </summary>
        public bool IsTax1Exempt { get; set; }

        /// <summary>
        /// Is Tax 2 Exempt
        /// </summary>
        public bool IsTax2Exempt { get; set; }

        /// <summary>
        /// Is there a combined rate
        /// </summary>
        public bool IsPiggybackRate { get; set; }

        /// <summary>
        /// Is this a European Community VAT Code.
        /// </summary>
        public bool IsECVatCode { get; set; }

        [NCJoinField(TableName = "ItemSalesTax", ForeignKey = "ItemSalesTaxRef", PrimaryKey = "NCItemSalesTaxID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef ItemSalesTaxRef { get; set; }
    }

    public class SalesTaxCalcService : DataServiceAttributes<SalesTaxCode>
    {
        /// <summary>
        /// These index the two-element SalesTaxInfo array. STATE (0) reads IsTax2Exempt and
        /// Tax2Rate, while FED (1) reads IsTax1Exempt and Tax1Rate.
        /// </summary>
        internal const int STATE = 0;
        internal const int FED = 1;

        /// <summary>
        /// SalesTaxCalcService
        /// </summary>
        /// <param name="session">Object with session specific data</param>
        public SalesTaxCalcService(SessionInfo session)
            : base(session, "SalesTaxCode", "NCSalesTaxCodeID", RecordTypeEnum.SalesTaxCode, true)
        {
        }

        /// <summary>
        /// Returns the sales tax code for document subtotal.  Can be the customer's sales tax code or the
        /// default sales tax code.
        /// </summary>
        /// <param name="isVatSystem">Indicates if the sales tax system is VAT</param>
        /// <param name="useCustTaxCodes">Indicates if Customers should use tax codes</param>
        /// <param name="customerSalesTaxCode">Customer's sales tax code</param>
        /// <param name="targetSalesTaxCode">Document's target sales tax code</param>
        /// <returns>Sales tax code to be applied to the document subtotal between SalesTaxCode and Target sales tax code</returns>
        internal SalesTaxCode GetSalesTaxCode(bool isVatSystem, bool useCustTaxCodes, SalesTaxCode customerSalesTaxCode, SalesTaxCode targetSalesTaxCode)
        {
            // Only the branch for two different codes fills this object. Every other branch
            // replaces it with a caller's instance or a listed code, so the result may be shared
            // with the caller.
            SalesTaxCode salesTax = new SalesTaxCode();

            // A null input becomes a blank code with Id 0, so it counts as "no code" and the Id
            // checks below cannot throw.
            if (targetSalesTaxCode == null)
                targetSalesTaxCode = new SalesTaxCode();

            if (customerSalesTaxCode == null)
                customerSalesTaxCode = new SalesTaxCode();

            // When customer tax codes are on and the customer has one, it wins in both VAT and
            // non-VAT systems.
            if (useCustTaxCodes && customerSalesTaxCode.Id != 0)
            {
                // Customer sales tax code takes over.
                salesTax = customerSalesTaxCode;
            }
            else
            {
                // For non-VAT systems, use whichever code is set. If both are set and differ, the
                // customer's properties are used with a combined taxable flag.
                if (!isVatSystem)
                {
                    if (customerSalesTaxCode.Id == 0 && targetSalesTaxCode.Id == 0)
                    {
                        // Neither has a tax code so use default and make tax not taxable.
                        salesTax = GetDefaultNonTaxCode();
                        // GetDefaultNonTaxCode never returns null, because GetSalesTaxCodes always
                        // appends a blank Id-0 code.
                        salesTax.IsTaxable = false;
                    }
                    else if (targetSalesTaxCode.Id == 0 && customerSalesTaxCode.Id != 0)
                    {
                        // Use customer sales tax code
                        salesTax = customerSalesTaxCode;
                    }
                    else if (targetSalesTaxCode.Id != 0 && customerSalesTaxCode.Id == 0)
                    {
                        // Use target sales tax code
                        salesTax = targetSalesTaxCode;
                    }
                    else if (targetSalesTaxCode.Id != customerSalesTaxCode.Id)
                    {
                        // Take customer sales tax code props; taxable only if both are taxable.
                        ReflectionHelper.CopyCommonProperties(customerSalesTaxCode, salesTax);
                        // Properties were copied into a new object, so neither input is changed.
                        // Example: a taxable customer code with a non-taxable target code gives
                        // IsTaxable false.
                        salesTax.IsTaxable = targetSalesTaxCode.IsTaxable && customerSalesTaxCode.IsTaxable;
                    }
                    else
                    {
                        // They're the same.
                        salesTax = targetSalesTaxCode;
                    }
                }
                else
                {
                    // Uses the target sales tax code.
                    salesTax = targetSalesTaxCode;
                }
            }

            return salesTax;
        }

        private SalesTaxCode GetDefaultNonTaxCode()
        {
            // The list holds every cached code plus one fresh blank code.
            List<SalesTaxCode> salesTaxCodes = GetSalesTaxCodes("");

            // Look for active tax code where IsTaxable is false
            SalesTaxCode salesTax = (from s in salesTaxCodes
                                     where s.IsActive && s.IsTaxable == false && s.Id != 0
                                     select s).FirstOrDefault();

            // The blank code appended by GetSalesTaxCodes always matches here.
            if (salesTax == null)
            {
                // Look for blank tax code.
                salesTax = (from s in salesTaxCodes
                            where s.Id == 0
                            select s).FirstOrDefault();
            }

            return salesTax;
        }

        /// <summary>
        /// Get Target Sales tax
        /// </summary>
        /// <param name="isVatSystem">Indicates if the system is VAT or not</param>
        /// <param name="targetSalesTaxCode">The target sales tax code</param>
        /// <param name="targetPriceExt">The target price extension</param>
        /// <param name="discountRate">The discount rate</param>
        /// <param name="discountSalesTaxCode">The discount's sales tax code</param>
        /// <returns>SalesTaxInfo array representing both state and federal taxes</returns>
        internal SalesTaxInfo[] CalcTargetSalesTax(bool isVatSystem, SalesTaxCode targetSalesTaxCode, decimal targetPriceExt, decimal discountRate, SalesTaxCode discountSalesTaxCode = null, decimal itemSalesTaxRate = 0)
        {
            // Non-VAT amounts are rounded to 8 decimals and VAT amounts to 2.
            int precision = 8;
            if (isVatSystem)
                precision = 2;

            SalesTaxInfo[] salesTaxInfo = new SalesTaxInfo[] {
				new SalesTaxInfo() { TaxableAmount = 0, TaxAmount = 0},
				new SalesTaxInfo() { TaxableAmount = 0, TaxAmount = 0 }
			};

            // Both rates stay 0 (no discount) when a non-VAT call passes no discountSalesTaxCode.
            decimal[] targetDiscRate = new decimal[2];

            if (isVatSystem)
            {
                // VAT
                for (int i = 0; i <= 1; i++)
                {
                    // In VAT, the discount applies to a tax slot only when the target code is not
                    // exempt for that slot.
                    bool isTaxExempt = (i == STATE ? targetSalesTaxCode.IsTax2Exempt : targetSalesTaxCode.IsTax1Exempt);
                    if (isTaxExempt)
                    {
                        targetDiscRate[i] = 0;
                    }
                    else
                    {
                        targetDiscRate[i] = discountRate;
                    }
                }
            }
            else
            {
                if (discountSalesTaxCode != null)
                {
                    if (discountSalesTaxCode.IsTaxable)
                    {
                        targetDiscRate[FED] = discountRate;
                        targetDiscRate[STATE] = discountRate;
                    }
                    else
                    {
                        targetDiscRate[FED] = 0;
                        targetDiscRate[STATE] = 0;
                    }
                }
            }

            for (int i = 0; i <= 1; i++)
            {
                bool isTaxExempt = (i == STATE ? targetSalesTaxCode.IsTax2Exempt : targetSalesTaxCode.IsTax1Exempt);

                // to avoid sales tax lines with a 0.00 amount.
                if ((isVatSystem && !isTaxExempt) || targetSalesTaxCode.IsTaxable)
                {
                    // STATE is not taxed on the whole item in Canada, so we use another field to indicate what needs to be taxed.
                    if (i == STATE || isVatSystem)
                        salesTaxInfo[i].TaxableAmount = Math.Round(targetPriceExt - (targetPriceExt * targetDiscRate[i]), precision);

                    if (i == STATE)
                    {
                        if (targetSalesTaxCode.IsPiggybackRate)
                        {
                            // Tax2Rate is charged on the base grossed up by Tax1Rate. Example: 90
                            // × (1 + 0.05) × 0.08 = 7.56.
                            salesTaxInfo[i].TaxAmount = Math.Round(salesTaxInfo[i].TaxableAmount * ((1 + targetSalesTaxCode.Tax1Rate) * targetSalesTaxCode.Tax2Rate), precision);
                        }
                        else
                        {
                            // Without piggyback, the state tax uses the itemSalesTaxRate
                            // parameter, not Tax2Rate. With its default of 0, the tax is 0.
                            salesTaxInfo[i].TaxAmount = Math.Round(salesTaxInfo[i].TaxableAmount * itemSalesTaxRate, precision);
                        }
                    }
                    else
                    {
                        // FED uses Tax1Rate.
                        salesTaxInfo[i].TaxAmount = Math.Round(salesTaxInfo[i].TaxableAmount * targetSalesTaxCode.Tax1Rate, precision);
                    }
                }
            }

            return salesTaxInfo;
        }

        /// <summary>
        /// Returns the sales tax code for a item ship method combo
        /// </summary>
        /// <param name="itemId">Item id of the item selected</param>
        /// <returns>Sales tax of the item ship method combo</returns>
        internal SalesTaxCode GetShipMethodItemSalesTaxCode(int itemId)
        {
            SalesTaxCode salesTaxCode = null;

            // The context is fetched lazily, and the finally block closes its connection even if
            // the query throws.
            if (DB == null)
                DB = AppSession.GetDBContext();

            try
            {
                //We don't set the ship method sales tax code on the item unless specified different from the item level sales tax code.
                int itemSalesTaxId = Convert.ToInt32(DB.ExecScalar("select isnull(SalesTaxCodeRef,0) from ItemInventory Where NCItemInventoryID = " + itemId));
                if (itemSalesTaxId != 0)
                {
                    salesTaxCode = new SalesTaxCode();
                    // Only Id is set. All other properties keep their defaults (StateOnly, zero
                    // rates, not taxable).
                    salesTaxCode.Id = itemSalesTaxId; //straight retrieval via NC classes is too heavy.
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            // Returns null when the item has no sales tax code.
            return salesTaxCode;
        }

        /// <summary>
        /// Gets an array of sales tax codes
        /// </summary>
        /// <param name="ids">CSV of various ids.</param>
        /// <returns>List of all SalesTaxCodes plus a blank one.</returns>
        public List<SalesTaxCode> GetSalesTaxCodes(string ids)
        {
            // This copies the cached list so that adding the blank code leaves the cache
            // unchanged. The codes themselves are still the cached instances.
            List<SalesTaxCode> salesTaxCodes = new List<SalesTaxCode>(List());
            salesTaxCodes.Add(new SalesTaxCode());
            return salesTaxCodes;
        }

        /// <summary>
        /// Get a list of sales tax codes cached
        /// </summary>
        /// <returns>Array of SalesTaxCodes. </returns>
        public override List<SalesTaxCode> List()
        {
            // The cache is kept per tenant. The cached list itself is returned, so callers must
            // copy it before changing it.
            string key = CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.Location, "SalesTaxCodes");
            var sc = (List<SalesTaxCode>)CacheManager.GetCache(key);
            if (sc == null)
            {
                sc = base.List();
                CacheManager.SetCache(key, sc, 0);
            }
            return sc;
        }

    }
}
