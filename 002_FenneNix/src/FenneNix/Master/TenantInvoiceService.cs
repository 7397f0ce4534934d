/*
 * Loads, builds and saves tenant invoices with their line items. Create turns a contract's lines
 * into an unsaved invoice: either in full, or prorated for only the quantity added since an older
 * contract. Save writes the header and then each line in one transaction. GetOpenInvoice lists
 * invoices with an unpaid balance, which TenantPaymentService uses to apply payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix.Master
{
    public class TenantInvoiceService : DataServiceNonFields<TenantInvoice>
    {
        public TenantInvoiceService() : base(null, "TenantInvoice", "Id", true) { }

        /// <summary>
        /// Returns the most recent invoice for the contract by [Date]. DB is reset to null
        /// afterwards, so the next call opens its own connection.
        /// </summary>
        public TenantInvoice GetLastInvoice(int contractId)
        {
            DB = GetDBConn();
            try
            {
                return Load<TenantInvoice>(DB, string.Format("select top 1 * from TenantInvoice where ContractId = {0} order by [Date] desc", contractId));
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
                DB = null;
            }
        }

        /// <summary>
        /// Loads the header, then fills Items with the rows whose InvoiceId equals id.
        /// </summary>
        public override TenantInvoice Load(int id)
        {
            var inv = base.Load(id);
            var filters = new List<FilterField>();

            filters.Add(new FilterField { IsHidden = true, FieldName = "InvoiceId", FilterValueArray = id.ToString() });
            var iService = new TenantInvoiceItemService();
            inv.Items = iService.List(filters);
            return inv;

        }

        /// <summary>
        /// Bills every line in full. For 3 units at 9.99 with TaxRate 0.08, the subtotal is 29.97
        /// and the tax of 2.3976 rounds to 2.40, so TotalAmount is 32.37.
        /// </summary>
        public TenantInvoice Create(TenantContract contract)
        {
            var res = new TenantInvoice() { Date = DateTime.UtcNow.Date, ContractId = contract.Id, TenantId = contract.TenantId };

            decimal tAmt;
            tAmt = 0;
            decimal subAmt;
            subAmt = 0;
            foreach (var ci in contract.Items)
            {
                var invItem = new TenantInvoiceItem { ItemId = ci.ItemId, Price = ci.Price, TaxRate = ci.TaxRate, Quantity = ci.Quantity };
                // Each line is rounded before summing, so totals can differ by cents from rounding
                // the sum; Math.Round on decimal rounds midpoints to even.
                subAmt += Math.Round(invItem.Quantity * invItem.Price, 2);
                tAmt += Math.Round(invItem.Quantity * invItem.Price * invItem.TaxRate, 2);
                res.Items.Add(invItem);
            }

            res.TaxAmount = tAmt;
            res.TotalAmount = tAmt + subAmt;

            return res;
        }

        /// <summary>
        /// Bills only growth. New quantity 5 against old 3, at price 10 with factor 0.5 and TaxRate
        /// 0.1, gives q 2, subtotal 10.00, tax 1.00 and total 11.00. Lines missing from the old
        /// contract bill their full quantity; reduced or unchanged lines are left off.
        /// </summary>
        public TenantInvoice Create(TenantContract contract, TenantContract oldContract, decimal factor)
        {
            var res = new TenantInvoice() { Date = DateTime.UtcNow.Date, ContractId = contract.Id, TenantId = contract.TenantId };

            decimal subAmt;
            subAmt = 0;

            decimal tAmt;
            tAmt = 0;

            foreach (var ci in contract.Items)
            {
                var invItem = new TenantInvoiceItem { ItemId = ci.ItemId, Price = ci.Price, TaxRate = ci.TaxRate };
                var oldItem = oldContract.Items.Where(i => i.ItemId == ci.ItemId).FirstOrDefault();
                var q = ci.Quantity;
                if (oldItem !=null)
                {
                    q = q - oldItem.Quantity;
                }

                if (q > 0)
                {
                    invItem.Quantity = q;
                    subAmt += Math.Round(invItem.Quantity * invItem.Price * factor, 2);
                    tAmt += Math.Round(invItem.Quantity * invItem.Price * factor * invItem.TaxRate, 2);
                    res.Items.Add(invItem);  
                }

            }

            res.TaxAmount = tAmt;
            res.TotalAmount = tAmt + subAmt;

            return res;
        }

        /// <summary>
        /// Saves the header first, so its Id can be stamped on each line as InvoiceId. If a caller
        /// set DB beforehand, localTran is true: the caller's transaction is used, nothing is
        /// committed or rolled back here, and DB is kept. Otherwise this method opens the
        /// transaction, commits or rolls it back, and clears DB.
        /// </summary>
        public override TenantInvoice Save(TenantInvoice data)
        {
            var localTran = false;

            if (DB == null)
            {
                DB = GetDBConn();
            }
            else
            {
                localTran = true;
            }
            try
            {
                if (!localTran)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }
                var iService = new TenantInvoiceItemService();
                // Sharing DB puts the line saves in the same transaction as the header.
                iService.DB = DB;

                data = base.Save(data);
                foreach (var i in data.Items)
                {
                    i.InvoiceId = data.Id;
                    iService.Save(i);
                }

                if (!localTran)
                {
                    DB.CommitTransaction();
                }
                return data;
            }
            catch
            {
                if (!localTran)
                {
                    DB.RollBackTransaction();
                }
                throw;
            }
            finally
            {

                DBFunc.HandleCloseConnection(DB);
                if (!localTran)
                {
                    DB = null;
                }
            }

        }

        /// <summary>
        /// An invoice is open when TotalAmount minus PaidAmount is above zero; the Id order decides
        /// which invoices ApplyPaymentToOpenInvoices fills first.
        /// </summary>
        public List<TenantInvoice> GetOpenInvoice(int tenantId)
        {
            DB = GetDBConn();
            try
            {
                return DBFunc.ListBySql<TenantInvoice>(
                     DB,
                     string.Format(" select * from {0} where TenantId = {1} and ((TotalAmount - PaidAmount) > 0) ORDER BY Id", 
                            TableName, tenantId));
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
                DB = null;
            }
        }

    }
}
