/*
 * Loads and saves tenant payments together with the rows that apply them to invoices, and keeps
 * each touched invoice's PaidAmount in step. ApplyPaymentToOpenInvoices spends a payment's
 * unapplied balance on the tenant's open invoices in Id order, inside one transaction, and returns
 * the pre-tax part of what it applied. Create builds an unsaved payment from a contract's card
 * details.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix.Master
{
    public class TenantPaymentService : DataServiceNonFields<TenantPayment>
    {
        public TenantPaymentService() : base(null, "TenantPayment", "Id", true) { }

        /// <summary>
        /// Loads the payment, then fills AppliedToInvoices from the rows with a matching PaymentId,
        /// because that list is skipped by the generic load.
        /// </summary>
        public override TenantPayment Load(int id)
        {


            var data = base.Load(id);

            var service = new TenantPaymentAppliedService();
            var filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, FieldName = "PaymentId", FilterValueArray = id.ToString() });
            data.AppliedToInvoices = service.List(filters);
            return data;
        }

        /// <summary>
        /// Saves the payment first, so each applied row can take its Id. A DB set by the caller
        /// means the caller's transaction is used, and nothing is committed or rolled back here.
        /// </summary>
        public override TenantPayment Save(TenantPayment data)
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

                data = base.Save(data);

                var service = new TenantPaymentAppliedService();
                service.DB = this.DB;
                foreach (var applied in data.AppliedToInvoices)
                {
                    applied.PaymentId = data.Id;
                    service.Save(applied);

                    // PaidAmount is recomputed as the sum of every applied row for the invoice
                    // rather than incremented, so saving the same application again leaves it
                    // unchanged.
                    var sql = string.Format(" UPDATE TenantInvoice SET  PaidAmount = "  +
                                 " ( SELECT sum([Applied]) FROM [TenantPaymentApplied] where InvoiceId = TenantInvoice.Id) " +
                                 " WHERE  Id = {0} ", applied.InvoiceId);
                    DB.ExecNonQuery(sql);
                }

                if (!localTran)
                {
                    DB.CommitTransaction();
                }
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
            }

            return data;
        }

        /// <summary>
        /// Example: a 150 payment with nothing applied, and open invoices A (total 110, tax 10) and
        /// B (total 55, tax 5). A takes 110 and adds 100/110 × 110 = 100.00. B takes the remaining
        /// 40 and adds 50/55 × 40 = 36.36. The loop then stops at 0, and 136.36 is returned.
        /// </summary>
        public decimal ApplyPaymentToOpenInvoices(TenantPayment data)
        {
            decimal subTotal;
            subTotal = 0;
            //Apply payments to open invoices
            DB = GetDBConn();
            TenantInvoiceService invService = new TenantInvoiceService();
            invService.DB = DB;
            var oInv = invService.GetOpenInvoice(data.TenantId);

            // Only the part not already applied is spent; at zero or below, nothing is saved and 0
            // is returned.
            var bAmount = data.Amount - data.AppliedToInvoices.Sum(x => x.Applied);
            if (bAmount <= 0)
            {
                return subTotal;
            }
            foreach (var inv in oInv)
            {
                var pApply = inv.TotalAmount - inv.PaidAmount;
                // Caps each application at whichever is smaller: the invoice's open balance or
                // what remains.
                if (pApply > bAmount)
                {
                    pApply = bAmount;
                }

                data.AppliedToInvoices.Add(new TenantPaymentApplied { InvoiceId = inv.Id, Applied = pApply, PaymentId = data.Id });
                subTotal += Math.Round(((inv.TotalAmount - inv.TaxAmount) / inv.TotalAmount) * pApply, 2);
                bAmount -= pApply;
                if (bAmount <= 0)
                {
                    break;
                }
            }

            try
            {
                DB.OpenConnection();
                DB.StartTransaction();
                // The payment is saved before the new rows, so a payment that had no Id yet gives
                // them a real PaymentId.
                data = base.Save(data);
                var pService = new TenantPaymentAppliedService();
                pService.DB = this.DB;
                //Save new applications and update the invoices
                foreach (var applied in data.AppliedToInvoices.Where(a => a.Id == 0))
                {
                    // Only rows still with Id 0, such as those added above, are saved; the
                    // matching open invoice has the amount added to its PaidAmount and is saved
                    // too.
                    var inv = oInv.Where(i => i.Id == applied.InvoiceId).FirstOrDefault();
                    applied.PaymentId = data.Id;
                    pService.Save(applied);
                    inv.PaidAmount += applied.Applied;
                    
                    invService.Save(inv);
          
                }

                DB.CommitTransaction();
            }
            catch
            {
                DB.RollBackTransaction();
                throw;
            }
            finally
            {

                DBFunc.HandleCloseConnection(DB);
            }

            return  subTotal;
        }


        /// <summary>
        /// Lists the distinct years of the tenant's payment dates, in the order the grouped query
        /// returns them. The current year is appended if missing; it comes from the local clock,
        /// while Create dates payments in UTC.
        /// </summary>
        public List<int> GetYearFilters(int tenantId)
        {

            List<int> years = new List<int>();
            string sql = string.Format("SELECT "+
                                        "  year([Date]) as Y "+
                                        " FROM TenantPayment where tenantid = {0} group by "+
                                        "  year([Date])", tenantId);
            DB = GetDBConn();

            using (DB.Connection)
            {
                DB.OpenConnection();

                using (var reader = DB.ExecReader(sql))
                {
                    while (reader.Read())
                    {
                        years.Add(DBFunc.DBInt32Value(reader, "Y"));
                    }
                }
            }
            var today = DateTime.Now.Year;
            if (years.Where(i => i == today).Count() == 0)
            {
                years.Add(today);
            }
            return years;
        }

        /// <summary>
        /// Builds an unsaved payment dated today in UTC, copying the card fields and email from the
        /// contract and joining the card's first and last names with a space.
        /// </summary>
        public TenantPayment Create(TenantContract contract, decimal amount)
        {
            return new TenantPayment
            {
                Amount = amount,
                CardAddress = contract.CardAddress,
                CardExpYear = contract.CardExpYear,
                CardExpMonth = contract.CardExpMonth,
                CardName = contract.CardFirstName + " " + contract.CardLastName,
                CardXXXX = contract.CardXXXX,
                CardZip = contract.CardZip,
                Date = DateTime.UtcNow.Date,
                Email = contract.Email,
                TenantId = contract.TenantId
            };
        }

    }
}
