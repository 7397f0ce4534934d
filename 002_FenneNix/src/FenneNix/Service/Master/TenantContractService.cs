/*
 * Manages tenant subscription contracts: loading and expiring contracts with their line items,
 * charging a card and creating or updating a recurring subscription at the Authorize.Net gateway,
 * cancelling, checking which apps a tenant may use, and running the billing job.
 * InitiateRecurringBilling is the main write path. Inside a database transaction held in this.DB,
 * it saves the contract, may charge a full or prorated stub payment, calls the gateway, then
 * confirms and commits. RunBilling turns contracts due since the last run into invoices, imports
 * settled subscription charges from the gateway as local payments, and emails each payer. Every
 * gateway helper sets the SDK's static environment and merchant credentials before its request, so
 * these calls share process-wide state.
 */
using FenneNix.Resources;
using AuthorizeNet.Api.Contracts.V1;
using AuthorizeNet.Api.Controllers;
using AuthorizeNet.Api.Controllers.Bases;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace FenneNix.Master
{
    /// <summary>
    /// The public Save is blocked. Contract rows are written only through InternalSave, base.Save
    /// and LoadCurrent's expiry update, and the first two share the connection and transaction held
    /// in this.DB.
    /// </summary>
    public class TenantContractService : DataServiceNonFields<TenantContract>
    {
        public TenantContractService() : base(null, "TenantContract", "Id", true) { }

        /// <summary>
        /// Returns the newest (highest Id) contract for the tenant that is not cancelled and has no
        /// end date or one not yet passed, optionally only a confirmed one, with its items
        /// attached. It first marks every uncancelled contract of the tenant whose EndDate has
        /// passed as cancelled now and unconfirmed. An expired contract is therefore never returned
        /// and no longer matches the IsConfirmed filter in GetBillableContracts.
        /// </summary>
        public TenantContract LoadCurrent(int tenantId, bool confirmedOnly)
        {
            var sql = string.Empty;

            // A connection already set on this.DB by a caller is reused; otherwise a new one is
            // taken.
            if (this.DB == null) { this.DB = GetDBConn(); }

            try
            {
                // update contract that are expired
                using (this.DB.Connection)
                {
                    // Both timestamps use the database's UTC clock, the same clock the select
                    // below compares against.
                    sql = $"UPDATE TenantContract SET CancelDate = getutcdate(), IsConfirmed = 0 WHERE CancelDate is null AND EndDate <= getutcdate() AND TenantId = {tenantId}";
                    this.DB.ExecNonQuery(sql);
                }

                //Run the normal sql
                sql = $@"  select top 1 * from  TenantContract where TenantId={tenantId} and CancelDate is null and (EndDate >= getutcdate() or EndDate is null)";
                // ValidateApp passes true, so only a contract that completed
                // InitiateRecurringBilling counts toward app quotas.
                if (confirmedOnly) { sql += " and isconfirmed = 1"; }
                sql += " order by Id desc";
                var item = Load<TenantContract>(this.DB, sql);
                // Items are read by the loaded contract's Id through the same this.DB connection.
                GetItems(item);
                return item;
            }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }

        }

        /// <summary>
        /// Overrides the base load to also fill Items; CancelContract calls base.Load directly
        /// because it does not need them.
        /// </summary>
        public override TenantContract Load(int id)
        {
            var item = base.Load(id);
            GetItems(item);
            return item;
        }

        /// <summary>
        /// Finds a contract by the gateway subscription id stored in GatewayId, without items.
        /// GetGatewayTransactions uses it to match settled charges to contracts and treats a result
        /// with Id 0 as no match.
        /// </summary>
        public TenantContract Load(string subscriptionId)
        {
            // Always takes a fresh connection, replacing whatever this.DB held.
            this.DB = GetDBConn();

            try
            {
                return Load<TenantContract>(this.DB, $"select * from {this.TableName} where GatewayId  = {DBFunc.FixString(subscriptionId, false)}");
            }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }

        }

        /// <summary>
        /// Always throws InvalidOperationException, so outside code cannot write a contract without
        /// the gateway steps in InitiateRecurringBilling or CancelContract.
        /// </summary>
        public override TenantContract Save(TenantContract data)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Saves the header first so a new contract gets its Id, then writes each item under that
        /// Id with an item service sharing this.DB, so the writes join any open transaction. Items
        /// with quantity 0 are deleted if already stored (Id != 0) and skipped if new; all others
        /// are saved. Zero-quantity items are then dropped from the in-memory list, so the returned
        /// contract matches what is stored.
        /// </summary>
        private TenantContract InternalSave(TenantContract data)
        {
            TenantContractItemService itemService = new TenantContractItemService();
            itemService.DB = this.DB;

            try
            {
                data = base.Save(data);

                foreach (var item in data.Items)
                {
                    // Must be set before the item save so items of a brand-new contract point at
                    // the Id base.Save just assigned.
                    item.ContractId = data.Id;

                    if ((item.Quantity == 0) && item.Id != 0) { itemService.Delete(item.Id); }
                    else if (item.Quantity != 0) { itemService.Save(item); }
                }
            }
            catch { throw; }

            data.Items.RemoveAll(i => i.Quantity == 0);
            return data;
        }

        /// <summary>
        /// Replaces contract.Items with the stored items whose ContractId equals this contract's
        /// Id, read through the shared this.DB.
        /// </summary>
        private void GetItems(TenantContract contract)
        {
            TenantContractItemService itemService = new TenantContractItemService();
            itemService.DB = this.DB;
            List<FilterField> flds = new List<FilterField>();
            flds.Add(new FilterField { IsHidden = true, FieldName = "ContractId", FilterValueArray = contract.Id.ToString() });
            contract.Items = itemService.List(flds);
        }

        /// <summary>
        /// Same lookup as Load(string): the contract with this GatewayId, without items, on a fresh
        /// connection.
        /// </summary>
        public TenantContract LoadByGatewayId(string gatewayId)
        {
            this.DB = GetDBConn();

            try
            {
                return Load<TenantContract>(this.DB, " select * from  TenantContract  Where GatewayId=" + DBFunc.FixString(gatewayId, false));
            }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }
        }

        /// <summary>
        /// Starts or changes the recurring subscription. previousAmount is the monthly total before
        /// this change and decides whether, and how much, to charge now. The steps run in this
        /// order: load the prior contract for proration and decide the cutoff. Then, in one
        /// transaction, save the contract unconfirmed, charge a stub payment, create or update the
        /// gateway subscription, and save again as confirmed with the full total.
        /// </summary>
        public TenantContract InitiateRecurringBilling(TenantContract contract, decimal previousAmount)
        {
            TenantContract originalContract = null;
            // For a contract not yet saved (Id 0), originalContract stays null; it is only passed
            // through to the prorated invoice.
            if (contract.Id != 0)
            {
                originalContract = Load(contract.Id);
            }

            //get the tenant to access OldCustomerId
            TenantService ts = new TenantService();
            var tenant = ts.Load(contract.TenantId);

            //Cutoff date is one month.  If tenant.oldcustomerid is set, these will be converted accounts
            bool IsPastCutOffDate = true;
            if (tenant.OLD_CustomerID.HasValue)
            {
                if (!(tenant.OLD_CustomerID == 0))
                {
                    IsPastCutOffDate = DateTime.UtcNow.Date > contract.StartDate.AddMonths(1);
                }
            }

            this.DB = GetDBConn();
            // An empty GatewayId means no gateway subscription exists yet. This flag chooses
            // create versus update and full versus prorated charge, and it is captured before
            // GatewayId is overwritten below.
            var isNewSubscription = string.IsNullOrEmpty(contract.GatewayId);

            try
            {
                // Everything given this.DB joins this transaction: InternalSave and the invoice
                // and payment services inside CreateStubPayment.
                this.DB.OpenConnection();
                this.DB.StartTransaction();

                //Save the contract
                contract.IsConfirmed = false;
                // Interim state inside the transaction: unconfirmed, with ConfirmedAmount still
                // the old amount. The final save below replaces both.
                contract.ConfirmedAmount = previousAmount;
                contract = InternalSave(contract);

                //create a payment if we are past a cutoff date.
                if (IsPastCutOffDate)
                {
                    // Runs before the gateway subscription call, so a failed charge throws before
                    // any subscription is created or changed.
                    CreateStubPayment(contract, previousAmount, isNewSubscription, originalContract);
                }

                //create or update the subscription at the gateway
                string subscriptionId = string.Empty;
                if (!isNewSubscription)
                {
                    UpdateSubscription(contract);
                    subscriptionId = contract.GatewayId;
                }
                else
                {
                    // CreateSubscription throws on any gateway error, so subscriptionId is only
                    // assigned from a successful response.
                    subscriptionId = CreateSubscription(contract).subscriptionId;
                }

                //Update the contract
                contract.EndDate = null;
                contract.GatewayId = subscriptionId;
                // Masking comes after every gateway call that sends CardXXXX as the card number,
                // because those calls need the full value.
                contract.CardXXXX = contract.CardXXXX.MaskInput(4);
                contract.IsConfirmed = true;
                contract.ConfirmedAmount = contract.TotalAmount;
                // base.Save is used because this.Save throws. Items were already written by
                // InternalSave and are not saved again here.
                base.Save(contract); //DON'T USE THIS.Save

                // Commits before the license refresh and marketing update, which run outside the
                // transaction.
                if (this.DB.HasTransaction) { this.DB.CommitTransaction(); }

                //refresh license limits
                ReinitializeLicenseInfo(contract);

                //update marketing
                if (tenant.MarketingId != null)
                {
                    // Only new subscriptions update marketing contacts, on a task that is not
                    // awaited, so this method returns without waiting for it.
                    if (isNewSubscription)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            Marketing m = new Marketing();
                            m.UpdateAllContacts(tenant, SubscriptionStatusEnum.Customer, null);
                        });
                    }
                }

                return contract;
            }
            catch (Exception ex)
            {
                // Rolls back the local saves, then rethrows the same exception object.
                if (this.DB.HasTransaction) { this.DB.RollBackTransaction(); }
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }
        }

        /// <summary>
        /// Decides what to charge now and, when anything is due, creates the invoice, charges the
        /// card and records a payment applied to that invoice. Returns the payment, or null when
        /// nothing is charged. A new subscription pays the full contract (pct 1). An existing
        /// subscription whose total rises pays the new invoice prorated by the share of the current
        /// billing period still remaining. One whose total stays the same or falls pays nothing
        /// now.
        /// </summary>
        private TenantPayment CreateStubPayment(TenantContract contract, decimal prevContractamount, bool isNewSubscription, TenantContract oldContract)
        {
            TenantInvoiceService invService = new TenantInvoiceService();
            invService.DB = this.DB;
            decimal pct = 1m;
            bool isProrated = false;
            DateTime filteredActiveStartMonth, filteredActiveEndMonth;

            if (!isNewSubscription && contract.TotalAmount > prevContractamount)
            {
                // The billing anchor is StartDate's day, clamped to this month's length. The
                // period ends on the next anchor date after today and starts one month earlier.
                // Example: StartDate day 31, today the 10th of a 30-day month that follows a
                // 31-day month. The anchor is 30, the period ends on the 30th and starts on the
                // previous month's 30th, so pct = 20 / 31 ≈ 0.645.
                var anchorDay = Math.Min(contract.StartDate.Day, DateTime.DaysInMonth(DateTime.UtcNow.Year, DateTime.UtcNow.Month));
                filteredActiveEndMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, anchorDay);
                // An anchor on or before today means the current period ends next month. AddMonths
                // clamps the day, so an anchor of 31 moved into a 30-day month lands on the 30th.
                if (filteredActiveEndMonth <= DateTime.UtcNow.Date) { filteredActiveEndMonth = filteredActiveEndMonth.AddMonths(1); }
                filteredActiveStartMonth = filteredActiveEndMonth.AddMonths(-1);
                pct = Convert.ToDecimal((filteredActiveEndMonth - DateTime.UtcNow.Date).TotalDays / (filteredActiveEndMonth - filteredActiveStartMonth).TotalDays);
                isProrated = true;

                // Keeps pct within 0..1; a pct of 0 skips the charge below.
                if (pct <= 0m) { pct = 0m; }
                else if (pct > 1m) { pct = 1m; }
            }

            // An unchanged or lower total on an existing subscription charges nothing now; the
            // updated gateway subscription bills the new amount from its next date.
            if (!isNewSubscription && contract.TotalAmount <= prevContractamount) { pct = 0m; }

            if (pct == 0m) { return null; }

            invService.DB = DB;
            TenantInvoice inv = null;
            // Only a new subscription reaches the non-prorated branch, because every existing one
            // was either prorated above or returned null.
            if (isProrated == false)
            {
                inv = invService.Create(contract);                                //Subscription is new.  Pay 100% of new contract
            }
            else
            {
                inv = invService.Create(contract, oldContract, pct);       //Subscription is increasing on month to date basis, 
            }

            TenantPaymentService payService = new TenantPaymentService();
            payService.DB = this.DB;
            // The payment is built for the invoice total before the charge. ProcessPayment throws
            // on a gateway error, so nothing after it is saved and the caller rolls back.
            TenantPayment pay = payService.Create(contract, inv.TotalAmount);
            var resp = (createTransactionResponse)ProcessPayment(contract, inv.TotalAmount);
            // Records the authorization code from the charge response as the payment's gateway
            // transaction id.
            pay.GatewayTxnId = resp.transactionResponse.authCode;
            // The invoice is saved before the applied record is added so that inv.Id is set.
            inv = invService.Save(inv);
            pay.AppliedToInvoices.Add(new TenantPaymentApplied { InvoiceId = inv.Id, Applied = pay.Amount });
            pay.CardXXXX = pay.CardXXXX.MaskInput(4);
            payService.Save(pay);

            //growsumo api call
            GrowSumoTransaction(contract.TenantId, inv.TotalAmount - inv.TaxAmount, pay.Id);
            return pay;
        }

        /// <summary>
        /// Reports a paid amount to an external referral service on a task that is not awaited. It
        /// only does so when the tenant's pending signup exists (Id != 0) and has the matching
        /// referrer. The customer key in the URL is the signup email with both '@' and '.' turned
        /// into '_'. The base URL comes from an app setting with a built-in fallback, and the
        /// basic-auth key pair switches with SystemVariables.IsDebug.
        /// </summary>
        private void GrowSumoTransaction(int tenantId, decimal paidamount, int paymentId)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                PendingSignupService pendingSignupService = new PendingSignupService();
                var pendingSignup = pendingSignupService.LoadByTenant(tenantId);
                if (pendingSignup.Id == 0 || pendingSignup.Referrer != "growsumo") { return; }
                Dictionary<string, object> valueDic = new Dictionary<string, object>();
                //amount in cents
                int amount = Convert.ToInt32(Math.Round(paidamount, 2) * 100);
                valueDic.Add("key", paymentId);
                valueDic.Add("amount", amount);
                valueDic.Add("currency", "USD");
                string json = JsonHelper.SerializeDictionary(valueDic);
                string email = pendingSignup.Email.Replace('@', '_').Replace('.', '_');
                var createReq = HttpWebRequestHelper.CreatRequest((System.Configuration.ConfigurationManager.AppSettings["GrowsumoApiUrl"] ?? "https://api.growsumo.com") + "/v1/customers/" + email + "/transactions", "POST", "application/json", "application/json");

                string name = @"GROWSUMO_PUBLIC_KEY";
                string key = @"GROWSUMO_SECRET_KEY";

                if (SystemVariables.IsDebug)
                {
                    name = @"GROWSUMO_TEST_PUBLIC_KEY";
                    key = @"GROWSUMO_TEST_SECRET_KEY";
                }

                HttpWebRequestHelper.AddBasicAuth(createReq, name, key);
                var resp = HttpWebRequestHelper.httpPOST(createReq, json);
            });
        }

        /// <summary>
        /// Drops the tenant's cached LicenseInfo and rebuilds it. ValidateApp reads this same cache
        /// key right after calling LoadLicenseInfo, so new contract quantities take effect on the
        /// next check.
        /// </summary>
        private void ReinitializeLicenseInfo(TenantContract contract)
        {
            TenantService ts = new TenantService();
            CacheManager.RemoveCache(CacheManager.ConstructKey(contract.TenantId, RecordTypeEnum.None, "LicenseInfo"));
            ts.LoadLicenseInfo(contract.TenantId);
        }

        /// <summary>
        /// Cancels the gateway subscription first; if that throws, the contract row is left
        /// unchanged. On success it stamps CancelDate now, clears IsConfirmed and saves without
        /// touching items, so LoadCurrent stops returning this contract. Then, if the tenant has a
        /// MarketingId, contacts are marked Canceled on a background task, and the license cache is
        /// refreshed.
        /// </summary>
        public TenantContract CancelContract(int id)
        {
            var contract = base.Load(id);

            try
            {
                CancelSubscription(contract.GatewayId);
                contract.CancelDate = DateTime.UtcNow;
                contract.IsConfirmed = false;
                base.Save(contract);

                TenantService ts = new TenantService();
                var tenant = ts.Load(contract.TenantId);
                if (tenant.MarketingId != null)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        Marketing m = new Marketing();
                        m.UpdateAllContacts(tenant, SubscriptionStatusEnum.Canceled, null);
                    });
                }

                ReinitializeLicenseInfo(contract);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }

            return contract;
        }

        /// <summary>
        /// Returns the apps of the given type that the tenant may use for appId. A trial license
        /// gets every app of that type, regardless of appId. Otherwise the result holds at most one
        /// entry: appId itself, when the current confirmed contract leaves that app a quantity
        /// above zero.
        /// </summary>
        public List<EntityRef> ValidateApp(SessionInfo session, AppTypeEnum apptype, int appId)
        {
            //Load based upon source
            AppService asv = new AppService();
            var allApps = asv.List().Where(a => a.AppType == (int)apptype).ToList();

            //Load tenant license info regardless of trial
            TenantService ts = new TenantService();
            ts.LoadLicenseInfo(session.TenantId);
            // The cast relies on LoadLicenseInfo having just filled this cache key.
            var licenseInfo = (LicenseInfo)CacheManager.GetCache(CacheManager.ConstructKey(session.TenantId, RecordTypeEnum.None, "LicenseInfo"));

            //if is trial just get all apps, else filter based on contract item
            if (!licenseInfo.IsTrial)
            {
                //the contract will be filtered down to only the applicable app type
                var contract = LoadCurrent(session.TenantId, true);
                // Catalog of contract items; each entry links an item Id to an AppId and is used
                // to connect contract lines to apps.
                var allContractItems = new ContractItemService().List();

                OrderSourceService oss = new OrderSourceService(session);
                // One entry per active order source of this app type, joined to its app, so an app
                // with two active sources appears twice.
                var tenantApps = oss.List(new List<FilterField>
                {
                    new FilterField { FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "1" },
                    new FilterField {  PropertyName = "AppType", FilterValueArray = $"{(int)apptype}"}

                })
                          .Join(allApps, ta => ta.AppId, a => a.Id, (ta, a) => a)
                          .ToList();

                //distinct list of source Ids and total quantities
                var valQtyList = allApps.Join(allContractItems,
                                            a => a.Id,
                                            ci => ci.AppId,
                                            (a, ci) => new { a, ci })
                              .Join(contract.Items,
                                      a => a.ci.Id,
                                      i => i.ItemId,
                                      (a, i) => new { a, i })
                              .GroupBy(a => a.a.a.Id, c => c.i, (key, g) => new FillLotOrSerial
                              {
                                  Id = key,
                                  Quantity = g.Sum(j => j.Quantity)
                              })
                              .ToList();

                // valQtyList sums the contract's line quantities per app through the catalog:
                // lines of quantity 2 and 1 on two catalog items of app 7 give { Id 7, Quantity 3
                // }. Each active source of an app other than appId uses up one unit of that app's
                // quantity. Sources of appId itself are not counted, so appId is judged on its
                // summed quantity.
                foreach (var tapp in tenantApps)
                {
                    var fld = valQtyList.Where(a => a.Id == tapp.Id).FirstOrDefault();
                    if (fld != null)
                    {
                        if (tapp.Id != appId)
                            fld.Quantity -= 1;
                    }
                }

                // An app with no contract lines has no valQtyList entry and is dropped by the
                // join.
                var result = allApps.Join(valQtyList, a => a.Id, v => v.Id, (a, v) => new { a, v })
                          .Where(a => a.v.Quantity > 0 && a.a.Id == appId)
                          .Select(a => new EntityRef { Id = a.a.Id, Name = a.a.Name })
                          .ToList();

                return result;
            }
            else
            {
                // Trial tenants are not checked against any contract.
                return allApps.Select(a => new EntityRef { Id = a.Id, Name = a.Name }).ToList();
            }
        }

        /// <summary>
        /// Billing job, only allowed when SystemVariables.IsSaaS is set. It covers each day from
        /// the day after the last recorded run up to today (UTC). It invoices confirmed contracts
        /// whose StartDate day falls in that span and imports settled subscription charges for the
        /// same span as payments. Each payment is applied to open invoices and the payer is
        /// emailed. Finally it records today as the last run and can mail the admin a CSV of what
        /// was sent.
        /// </summary>
        public void RunBilling(string adminEmail)
        {
            if (!SystemVariables.IsSaaS) { throw new InvalidOperationException(); }
            var unixTime = DateTime.UtcNow.Date;
            UtilityControllerService utilSrvc = new UtilityControllerService();
            // The last run date is kept in DateTimeModified of utility controller record 100.
            var utilCtrl = utilSrvc.Load(100); //100 is the admin id
            DateTime lastRun = (DateTime)utilCtrl.DateTimeModified;
            // Example: last run on the 5th and today the 7th give fromDate the 6th, so the 6th and
            // 7th are covered.
            DateTime fromDate = lastRun.AddDays(1).Date;

            //Create invoices from contracts
            List<TenantContract> contracts = GetBillableContracts(fromDate, unixTime);

            TenantInvoiceService tisrv = new TenantInvoiceService();
            TenantContractItemService tcisrv = new TenantContractItemService();
            foreach (var c in contracts)
            {
                // GetBillableContracts returns contracts without items, so items are loaded here
                // before each invoice is built.
                c.Items = tcisrv.List(" ContractId = " + c.Id);
                tisrv.DB = null;
                var invoice = tisrv.Create(c);
                tisrv.Save(invoice);
            }

            //get payments from gateway and create sync local records
            TenantPaymentService payService = new TenantPaymentService();
            var gatewayPayments = GetGatewayTransactions(fromDate, unixTime);

            //Save locally, apply to invoices and send an emails
            List<string> emailRecord = new List<string>();
            foreach (var p in gatewayPayments)
            {
                payService.DB = null;
                payService.Save(p);
                // The value returned by applying the payment, not p.Amount, is what is reported to
                // the referral service below.
                decimal prevPayment = payService.ApplyPaymentToOpenInvoices(p);
                EmailSender sender = new EmailSender();

                //email payment confirmation
                var subj = EmailMsgs.PaymentConfirmationSubject;
                // Fills in the card name, the amount with two decimals plus " USD", and the last
                // four characters of CardXXXX.
                var msg = string.Format(EmailMsgs.PaymentConfirmation, p.CardName, p.Amount.ToString("N2") + " USD", p.CardXXXX.Right(4));
                sender.Send(p.Email, subj, msg);

                //record what was sent for sending a copy to the admin if specified
                emailRecord.Add(string.Join(",", p.Email, p.Amount.ToString()));

                GrowSumoTransaction(p.TenantId, prevPayment, p.Id);
            }

            //update last run time
            utilCtrl.DateTimeModified = unixTime;
            utilSrvc.Save(utilCtrl);

            //send Admin email payment processed copy
            if (!string.IsNullOrEmpty(adminEmail) && emailRecord.Count > 0)
            {
                MemoryStream ms = new MemoryStream();
                StreamWriter sw = new StreamWriter(ms);
                // The attachment is CSV text: this header, then one "email,amount" line per
                // payment emailed.
                sw.WriteLine("Email,PaymentAmount");
                foreach (var re in emailRecord)
                {
                    sw.WriteLine(re);
                }
                sw.Flush();
                sw.Dispose();

                var subj = "Payment emails sent - Billing Utility";
                EmailSender sender = new EmailSender();

                StringBuilder sb = new StringBuilder();
                sb.Append("Dear Admin,");
                sb.AppendLine($"This is an AUTOMATED EMAIL sent by the billing utility to inform you that I've sent out {emailRecord.Count.ToString()} payment email(s)");
                sb.AppendLine(" ");
                sb.AppendLine("Attached is a record of all emails sent and the amounts requested. Please keep this for your records.");
                sender.Send(new MailMessage(adminEmail, adminEmail, subj, sb.ToString()), ms, "PaymentsSentByEmail.txt");
            }
        }

        /// <summary>
        /// For each day from `from` to `to` inclusive, collects confirmed contracts whose StartDate
        /// has that day of the month, skipping contracts that start today. A span longer than a
        /// month repeats day numbers and adds the same contract once per match. When `to` is 28
        /// February in a non-leap year, contracts anchored on the 29th are added too.
        /// </summary>
        private List<TenantContract> GetBillableContracts(DateTime from, DateTime to)
        {
            List<TenantContract> retVal = new List<TenantContract>();

            // Whole days between the dates; the loop runs diff + 1 times, so the 6th to the 7th
            // gives diff 1 and covers days 6 and 7.
            var diff = Convert.ToInt32((to - from).TotalDays);

            //Normal days
            for (int i = 0; i <= diff; i++)
            {
                var dt = from.AddDays(i);
                string sql = string.Format(" IsConfirmed = 1 and Day(StartDate) = {0} ", dt.Day);
                retVal.AddRange(List(sql).Where(s => s.StartDate.Date != DateTime.UtcNow.Date).ToList());    //remove contracts for current day to avoid repetitive billing
            }

            //leap day
            if (to.Month == 2 && to.Day == 28)
            {
                // The day after 28 February is in March only in a non-leap year.
                if (to.AddDays(1).Month == 3)
                {
                    string sql = string.Format(" IsConfirmed = 1 and  Day(StartDate) = {0} ", 29);
                    retVal.AddRange(List(sql).Where(s => s.StartDate.Date != DateTime.UtcNow.Date).ToList());    //remove contracts for current day to avoid repetitive billing
                }
            }

            return retVal;
        }

        /// <summary>
        /// Creates a monthly gateway subscription for the contract total, first billed one month
        /// after StartDate, with 9999 occurrences and no trial. It sends the full card number held
        /// in CardXXXX and uses the contract Id as invoice number. Returns the response on result
        /// code Ok. Otherwise it throws with the first gateway message's code and text, or a
        /// generic billing error when there is no response.
        /// </summary>
        private ARBCreateSubscriptionResponse CreateSubscription(TenantContract contract)
        {
            // Each gateway helper forces TLS 1.2 and sets the SDK's static run environment
            // (sandbox in debug) and merchant authentication. These settings are process-wide, so
            // concurrent calls share them.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (SystemVariables.IsDebug) { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.SANDBOX; }
            else { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.PRODUCTION; }
            // Index 0 is used as the merchant login name and index 1 as the transaction key.
            var cred = GetGateWayLoginCredentials();
            var apiLoginId = cred[0];
            var transactionKey = cred[1];

            // define the merchant information (authentication / transaction id)
            ApiOperationBase<ANetApiRequest, ANetApiResponse>.MerchantAuthentication = new merchantAuthenticationType()
            {
                name = apiLoginId,
                ItemElementName = ItemChoiceType.transactionKey,
                Item = transactionKey,
            };

            //set schedule interval - future subscriptions
            var interval = new paymentScheduleTypeInterval
            {
                unit = ARBSubscriptionUnitEnum.months,
                length = 1
            };

            //set schedule
            paymentScheduleType schedule = new paymentScheduleType
            {
                interval = interval,
                startDate = contract.StartDate.Date.AddMonths(1),  //new subscription starts one month after the contract start
                totalOccurrences = 9999,
                trialOccurrences = 0
            };

            //set payment
            var creditCard = new creditCardType
            {
                cardNumber = contract.CardXXXX,
                expirationDate = contract.CardExpMonth.ToString().PadLeft(2, '0') +
                                 contract.CardExpYear.ToString().Right(2).PadLeft(2, '0'),
            };

            //set payment
            var payment = new paymentType
            {
                Item = creditCard
            };

            //set billing info
            var billingAddress = new nameAndAddressType
            {
                firstName = contract.CardFirstName,
                lastName = contract.CardLastName,
                address = contract.CardAddress,
                zip = contract.CardZip
            };

            //create the subscription
            var subscription = new ARBSubscriptionType()
            {
                amount = contract.TotalAmount,
                trialAmount = 0.00m,
                paymentSchedule = schedule,
                billTo = billingAddress,
                payment = payment,
                name = EmailMsgs.SubscriptionName,
                order = new orderType
                {
                    invoiceNumber = contract.Id.ToString(),
                    description = EmailMsgs.SubscriptionName
                }

            };

            var request = new ARBCreateSubscriptionRequest { subscription = subscription };
            var controller = new ARBCreateSubscriptionController(request);
            controller.Execute();
            var resp = controller.GetApiResponse();

            // An error response reports only its first message.
            if (resp != null && resp.messages.resultCode == messageTypeEnum.Ok)
            {
                return resp;
            }
            else if (resp != null)
            {
                throw new Exception("Error: " + resp.messages.message[0].code + "  " + resp.messages.message[0].text);
            }

            throw new Exception(ValidationErrors.UnknowBillingError);
        }

        /// <summary>
        /// Updates the subscription named by GatewayId to the contract's current total, card and
        /// billing name and address, moving its schedule start to one month after StartDate.
        /// isCancelAfterCutOff limits the schedule to one occurrence. InitiateRecurringBilling
        /// leaves it false, which keeps 9999 occurrences. Errors are handled as in
        /// CreateSubscription.
        /// </summary>
        private ARBUpdateSubscriptionResponse UpdateSubscription(TenantContract contract, bool isCancelAfterCutOff = false)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (SystemVariables.IsDebug) { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.SANDBOX; }
            else { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.PRODUCTION; }
            var cred = GetGateWayLoginCredentials();
            var apiLoginId = cred[0];
            var transactionKey = cred[1];

            // define the merchant information (authentication / transaction id)
            ApiOperationBase<ANetApiRequest, ANetApiResponse>.MerchantAuthentication = new merchantAuthenticationType()
            {
                name = apiLoginId,
                ItemElementName = ItemChoiceType.transactionKey,
                Item = transactionKey,
            };

            //set schedule
            paymentScheduleType schedule = new paymentScheduleType
            {
                startDate = contract.StartDate.Date.AddMonths(1),                                       //subscription should start on the next bill date
                totalOccurrences = Convert.ToInt16(isCancelAfterCutOff ? 1 : 9999)        //if cancelled, set to 1 transaction on cutoff day
            };

            //set payment
            var creditCard = new creditCardType
            {
                cardNumber = contract.CardXXXX,
                expirationDate = contract.CardExpMonth.ToString().PadLeft(2, '0') +
                                 contract.CardExpYear.ToString().Right(2).PadLeft(2, '0'),
            };

            //set payment
            var payment = new paymentType
            {
                Item = creditCard
            };

            //set billing info
            var billingAddress = new nameAndAddressType
            {
                firstName = contract.CardFirstName,
                lastName = contract.CardLastName,
                address = contract.CardAddress,
                zip = contract.CardZip
            };

            //create the subscription
            var subscription = new ARBSubscriptionType()
            {
                amount = contract.TotalAmount,
                trialAmount = 0.00m,
                paymentSchedule = schedule,
                billTo = billingAddress,
                payment = payment
            };

            var request = new ARBUpdateSubscriptionRequest
            {
                subscription = subscription,
                subscriptionId = contract.GatewayId
            };

            var controller = new ARBUpdateSubscriptionController(request);
            controller.Execute();
            var resp = controller.GetApiResponse();

            if (resp != null && resp.messages.resultCode == messageTypeEnum.Ok)
            {
                return resp;
            }
            else if (resp != null)
            {
                throw new Exception("Error: " + resp.messages.message[0].code + "  " + resp.messages.message[0].text);
            }

            throw new Exception(ValidationErrors.UnknowBillingError);
        }

        //cancel subscription
        private ARBCancelSubscriptionResponse CancelSubscription(string subsciptionId)
        {
            // Cancels the gateway subscription with the given id. A missing response throws
            // ValidationErrors.UnknowError rather than the billing error the other helpers use.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (SystemVariables.IsDebug) { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.SANDBOX; }
            else { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.PRODUCTION; }
            var cred = GetGateWayLoginCredentials();
            var apiLoginId = cred[0];
            var transactionKey = cred[1];

            // define the merchant information (authentication / transaction id)
            ApiOperationBase<ANetApiRequest, ANetApiResponse>.MerchantAuthentication = new merchantAuthenticationType()
            {
                name = apiLoginId,
                ItemElementName = ItemChoiceType.transactionKey,
                Item = transactionKey,
            };

            var request = new ARBCancelSubscriptionRequest
            {
                subscriptionId = subsciptionId
            };

            var controller = new ARBCancelSubscriptionController(request);
            controller.Execute();
            var response = controller.GetApiResponse();

            if (response != null && response.messages.resultCode == messageTypeEnum.Ok)
            {
                return response;
            }
            else if (response != null)
            {
                throw new Exception("Error: " + response.messages.message[0].code + "  " + response.messages.message[0].text);
            }

            throw new Exception(ValidationErrors.UnknowError);
        }

        /// <summary>
        /// Charges the amount to the contract's card immediately as an auth-and-capture
        /// transaction, sending the CVV with the number, expiry and billing name and address. The
        /// expiry is MMYY: the month zero-padded plus the last two digits of the year, so month 3
        /// with a year ending in 29 gives "0329". It returns the base response type, which
        /// CreateStubPayment casts to createTransactionResponse to read the auth code.
        /// </summary>
        private ANetApiResponse ProcessPayment(TenantContract contract, decimal amount)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            //run mode
            if (SystemVariables.IsDebug) { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.SANDBOX; }
            else { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.PRODUCTION; }

            //authentication
            var cred = GetGateWayLoginCredentials();
            var apiLoginId = cred[0];
            var transactionKey = cred[1];
            ApiOperationBase<ANetApiRequest, ANetApiResponse>.MerchantAuthentication = new merchantAuthenticationType()
            {
                name = apiLoginId,
                ItemElementName = ItemChoiceType.transactionKey,
                Item = transactionKey,
            };

            // create a payment object containing the card
            var creditCard = new creditCardType
            {
                cardNumber = contract.CardXXXX,
                expirationDate = contract.CardExpMonth.ToString().PadLeft(2, '0') +
                                 contract.CardExpYear.ToString().Right(2).PadLeft(2, '0'),
                cardCode = contract.CVVData
            };

            //bill to
            var billingAddress = new customerAddressExType
            {
                firstName = contract.CardFirstName,
                lastName = contract.CardLastName,
                address = contract.CardAddress,
                zip = contract.CardZip
            };

            //standard api call to retrieve response
            var paymentType = new paymentType { Item = creditCard };
            var transactionRequest = new transactionRequestType
            {
                transactionType = transactionTypeEnum.authCaptureTransaction.ToString(),    // charge the card
                amount = amount,
                payment = paymentType,
                billTo = billingAddress
            };
            var createRequest = new createTransactionRequest { transactionRequest = transactionRequest };
            var controller = new createTransactionController(createRequest);
            controller.Execute();
            var response = controller.GetApiResponse();

            if (response != null && response.messages.resultCode == messageTypeEnum.Ok)
            {
                return response;
            }
            else if (response != null)
            {
                throw new Exception("Error: " + response.messages.message[0].code + "  " + response.messages.message[0].text);
            }

            throw new Exception(ValidationErrors.UnknowBillingError);
        }

        /// <summary>
        /// Returns the gateway login name and transaction key chosen by SystemVariables.IsDebug.
        /// The helpers choose sandbox or production by the same flag, so the pair matches the
        /// environment.
        /// </summary>
        private string[] GetGateWayLoginCredentials()
        {
            string[] result = new string[2] { "", "" };

            if (SystemVariables.IsDebug)
            {
                result[0] = "SANDBOX_API_LOGIN_ID";
                result[1] = "SANDBOX_TRANSACTION_KEY";
            }
            else
            {
                result[0] = "API_LOGIN_ID";
                result[1] = "TRANSACTION_KEY";
            }

            return result;
        }

        /// <summary>
        /// Builds unsaved TenantPayment records for gateway transactions settled between the two
        /// dates. It lists settled batches in the range, then pages through each batch's
        /// transactions. Only a transaction tied to a subscription whose id matches a local
        /// contract's GatewayId produces a payment, carrying the settled amount, the gateway
        /// transaction id and the batch's UTC settlement date. An error or empty response ends
        /// paging for that batch without throwing.
        /// </summary>
        private List<TenantPayment> GetGatewayTransactions(DateTime from, DateTime to)
        {
            List<TenantPayment> ret = new List<TenantPayment>();

            //init stuff
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (SystemVariables.IsDebug) { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.SANDBOX; }
            else { ApiOperationBase<ANetApiRequest, ANetApiResponse>.RunEnvironment = AuthorizeNet.Environment.PRODUCTION; }
            var cred = GetGateWayLoginCredentials();
            var apiLoginId = cred[0];
            var transactionKey = cred[1];

            // define the merchant information (authentication / transaction id)
            ApiOperationBase<ANetApiRequest, ANetApiResponse>.MerchantAuthentication = new merchantAuthenticationType()
            {
                name = apiLoginId,
                ItemElementName = ItemChoiceType.transactionKey,
                Item = transactionKey,
            };

            //set up request
            var bl = new getSettledBatchListRequest();
            // Only the date part of each bound is sent.
            bl.firstSettlementDate = new DateTime(from.Year, from.Month, from.Day);
            bl.lastSettlementDate = new DateTime(to.Year, to.Month, to.Day);

            // Contract lookups go through a separate service instance, whose Load(string) opens
            // its own connection on each call.
            TenantContractService cservice = new TenantContractService();
            TenantPaymentService pservice = new TenantPaymentService();

            //execute the API call
            var batchController = new getSettledBatchListController(bl);
            batchController.Execute();
            var response = batchController.GetApiResponse();

            if (response != null && response.messages.resultCode == messageTypeEnum.Ok)
            {
                if (response.batchList != null)
                {
                    foreach (var batch in response.batchList)
                    {
                        var batchId = batch.batchId;
                        int pageNum = 1;
                        // pageNum doubles as the paging offset, starting at 1; setting it to 0
                        // ends the loop for this batch.
                        while (pageNum != 0)
                        {
                            //get all transactions from a batch
                            var transRequest = new getTransactionListRequest
                            {
                                batchId = batchId,
                                paging = new AuthorizeNet.Api.Contracts.V1.Paging
                                {
                                    limit = 100,  //we are limited to 100 :(
                                    offset = pageNum
                                },
                                sorting = new TransactionListSorting
                                {
                                    orderBy = TransactionListOrderFieldEnum.id,
                                    orderDescending = false
                                }
                            };
                            var transreqcontroller = new getTransactionListController(transRequest);
                            transreqcontroller.Execute();
                            var transresponse = transreqcontroller.GetApiResponse();

                            if (transresponse != null && transresponse.messages.resultCode == messageTypeEnum.Ok)
                            {
                                //retry until we have all the transactions in a batch
                                if (transresponse.transactions == null)
                                {
                                    // A null transaction list means the batch has no more pages.
                                    pageNum = 0;
                                }
                                else
                                {
                                    // p ends at the transaction count plus 1, so a page returning
                                    // 99 or more transactions requests the next page and fewer
                                    // ends the batch. For example, 100 transactions give p 101 and
                                    // page 2 is fetched; 40 give p 41 and paging stops.
                                    int p = 1;
                                    foreach (var trans in transresponse.transactions)
                                    {
                                        //get and process the local payment
                                        if (trans.subscription != null)
                                        {
                                            // The numeric subscription id is converted to text to
                                            // match the stored GatewayId.
                                            TenantContract contract = cservice.Load(trans.subscription.id.ToString());
                                            if (contract.Id != 0)
                                            {
                                                TenantPayment p1 = pservice.Create(contract, trans.settleAmount);

                                                p1.GatewayTxnId = trans.transId;
                                                // Payments are dated by the batch's settlement day,
                                                // not the transaction time.
                                                p1.Date = batch.settlementTimeUTC.Date;
                                                ret.Add(p1);
                                            }
                                        }
                                        p += 1;
                                    }

                                    //check if we hit the limit
                                    if (p >= 100)
                                        pageNum += 1;
                                    else
                                        pageNum = 0;
                                }
                            }
                            else
                            {
                                // An error response stops paging this batch and keeps what was
                                // gathered so far.
                                pageNum = 0;
                            }
                        }

                    }

                }
            }

            return ret;
        }




    }
}
