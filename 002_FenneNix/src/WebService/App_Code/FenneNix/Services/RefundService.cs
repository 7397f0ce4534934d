/*
 * Handles refunds kept in the Payment table, each with a customer ledger row matched on DocNo and
 * TranType and a list of links to the payments or credits it is applied to. Load adds card details
 * and the refund's existing links. Save writes the refund row, then the ledger row, then the
 * links, all on one connection. It then refreshes the sales documents or return credits behind
 * each link and calls SyncQProcess. Delete removes the links, ledger row and refund row before the
 * same refresh, and GetUnappliedPayments adds candidate links from a stored procedure.
 */
namespace FenneNix {
	using FenneNix.Resources;
	using System;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Linq;

	public class RefundService : DataServiceAttributes<Refund>
	{
		public RefundService(SessionInfo session) : base(session, "Payment", "ID", RecordTypeEnum.Refund, true)
		{ }

		public override Refund Load(int id)
		{
			Refund data = base.Load(id);
			var paymentBaseService = new PaymentBaseService(AppSession);
			paymentBaseService.DB = DB;
			paymentBaseService.PopulateCreditCardInfo(data);

			if (data.Id != 0)
			{
				var serv = new CustomerLedgerAppliedRefundPaymentMultipleService(AppSession);
				serv.DB = DB;
				List<FilterField> filterFields = new List<FilterField>();
				filterFields.Add(new FilterField() { IsHidden = true, PropertyName = "RefundRef.Id", FilterValueArray = id.ToString()});
				data.AppliedTo.AddRange(serv.List(filterFields, null, ""));
				foreach(var obj in data.AppliedTo)
				{
					// For links that already belong to this refund, the stored amount moves into
					// AppliedToDoc and AppliedAmount becomes 0. Save adds it back, so a stored 50
					// loads as AppliedToDoc 50 and AppliedAmount 0, and saves unchanged as 0 + 50
					// = 50.
					if (!obj.RefundRef.IsNullOrZero() && obj.RefundRef.Id == data.Id)
					{
						obj.AppliedToDoc = obj.AppliedAmount;
						obj.AppliedAmount = 0;
					}
				}
			}

			return data;
		}

		public override Refund Save(Refund data)
		{
			return Save(data, null);
		}

		internal Refund Save(Refund data, DBConn dbPassed = null)
		{
			// When a connection is passed in, the caller owns it, and the finally block closes DB
			// only when this method opened it.
			if (dbPassed == null)
				DB = AppSession.GetDBContext();
			else
				DB = dbPassed;

			var ledgerServ = new CustomerLedgerService(AppSession);
			ledgerServ.DB = DB;
			// The ledger row is looked up by the refund's Id before the save, so a new refund is
			// looked up with DocNo 0.
			CustomerLedger ledger = ledgerServ.Load(string.Format(" where {0}.DocNo = {1} and {0}.TranType = {2}", ledgerServ.TableName, data.Id, (int)data.RecordType));

			try
			{
				// The row is stored as the negative of the converted amount: an entered 100 is
				// saved as -|GetSaveFX(100, rate)|. The entered value is put back after base.Save,
				// so callers see what they typed.
				decimal orgAmount = data.Amount;

				var saveFXAmount = ConversionsHelper.GetSaveFX(data.Amount, data.ExchangeRate);
				data.Amount = -Math.Abs(saveFXAmount);

				if (data.Id != 0)
				{
					// On an update, DocNo and TranType are left out of the base save.
					ExcludeProperties = new string[] { "DocNo", "TranType" };
				}


				data = base.Save(data);
				data.Amount = orgAmount;

				ledger.DocNo = data.Id;
				ledger.CustomerRef = data.CustomerRef;
				ledger.TranType = data.RecordType;
				// The ledger keeps the converted amount as a positive value, the opposite sign to
				// the refund row.
				ledger.Amount = ConversionsHelper.GetSaveFX(Math.Abs(data.Amount),data.ExchangeRate);
				ledger.Date = data.Date;
				ledger = ledgerServ.Save(ledger);

				PaymentService paymentService = new PaymentService(AppSession);
				paymentService.DB = DB;

				CustomerLedgerOrderLinkSalesDocService CLSDServ = new CustomerLedgerOrderLinkSalesDocService(AppSession);
				CLSDServ.DB = DB;

				var appliedToServ = new CustomerLedgerAppliedRefundPaymentService(AppSession);
				appliedToServ.DB = DB;

				foreach (var item in data.AppliedTo)
				{
					// Links point at the ledger row's Id, so the ledger must be saved before this
					// loop runs.
					item.CustomerLedgerRef = new EntityRef() { Id = ledger.Id };

					// Auto-applied may return recalculated applied amount % against a SalesDoc in which case we must increment
					if (!item.RefundRef.IsNullOrZero() && item.RefundRef.Id == data.Id)
					{
						item.AppliedAmount += item.AppliedToDoc;
					}
					else
					{
						item.AppliedAmount = item.AppliedToDoc;
					}

					
					// DELETE records that are already applied to and have been modified to zero
					if ((item.AppliedAmount == 0 && !item.RefundRef.IsNullOrZero() && item.RefundRef.Id == data.Id))
					{
						// A link that belonged to this refund and now totals 0 is deleted. A new
						// link with AppliedToDoc 0 is neither saved nor deleted.
						appliedToServ.Delete(item.Id);
					}
					// SAVE new records or records that are already applied to and have been modified
					else if (item.AppliedToDoc != 0)
					{
						appliedToServ.Save(item);
					}
				}

				// This second pass runs only after every link is written. Changed links and links
				// of this refund are refreshed, and AppliedToDoc is reset to 0 on the returned
				// object.
				foreach (var app in data.AppliedTo)
				{
					// Only need to update Sales Doc Due Date and Paid Amount if this Payment has applied to some value (and is saved)
					// or its already applied to and was changed to 0
					if (app.AppliedToDoc != 0 ||
						!app.RefundRef.IsNullOrZero() && app.RefundRef.Id == data.Id)
					{
						// For a payment link, Focus is switched before each list is read, and
						// every linked order and sales document gets its paid amount and status
						// recalculated. Any other link type reloads and resaves its return credit.
						if (app.PaymentTranType == RecordTypeEnum.Payment)
						{
							var pay = paymentService.Load(app.PaymentRef.Id);
							pay.Focus = PaymentFocusEnum.OrderLinks;
							foreach (var ol in pay.OrderLinks)
							{
								var salesDocPayments = new SalesDocPayments(AppSession, ol.TranType, ol.DocNo, DB);
								salesDocPayments.UpdateSalesDocPaidAmountAndStatus(true, true);
							}
							pay.Focus = PaymentFocusEnum.SalesDocs;
							foreach(var sd  in pay.SalesDocLinks)
							{
								var salesDocPayments = new SalesDocPayments(AppSession, sd.TranType, sd.DocNo, DB);
								salesDocPayments.UpdateSalesDocPaidAmountAndStatus(true, true);
							}
						}
						else //If choice was to CreateCredits, create the Credit for this Payment
						{
							var rw = new ReturnCreditWrapper(AppSession);
							rw.Load(app.CustomerLedgerToRef.Id, DB);
							rw.Save(DB);
						}
					}
					app.AppliedToDoc = 0;
				}

				PaymentBaseService paymentBaseService = new PaymentBaseService(AppSession);
				// Delete makes the same call with its third argument set to true.
				paymentBaseService.SyncQProcess(data, false, false);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (dbPassed == null)
					DBFunc.HandleCloseConnection(DB);
			}

			return data;
		}

		public override bool Delete(int id)
		{
			// The refund is loaded first so its links can be deleted and then refreshed. Read-only
			// refunds and refunds that cannot be processed are rejected.
			Refund paymentToDelete = Load(id);
			if (paymentToDelete.IsReadOnly || !paymentToDelete.CanProcess)
			{
				throw new Exception(ValidationErrors.RefundCannotBeDeleted);
			}
			PaymentService paymentService = new PaymentService(AppSession);
			paymentService.DB = DB;

			// Delete always opens its own context and closes it in the finally block.
			DB = AppSession.GetDBContext();

			var orderSvc = new SalesOrderService(AppSession);
			orderSvc.DB = DB;

			var ledgerService = new CustomerLedgerService(AppSession);
			ledgerService.DB = DB;

			try
			{

				var serv = new CustomerLedgerAppliedRefundPaymentService(AppSession);
				serv.DB = DB;

				// Links go first, then the ledger row, then the refund row. The refresh below uses
				// the links held in memory from Load.
				foreach(var item in paymentToDelete.AppliedTo)
				{
					serv.Delete(item.Id);
				}

				ledgerService.Delete(paymentToDelete.Id, RecordTypeEnum.Refund);
				base.Delete(id);


				// Update SalesDoc Status and Paid amount
				foreach (var app in paymentToDelete.AppliedTo)
				{
					if (app.PaymentTranType == RecordTypeEnum.Payment)
					{
						var pay = paymentService.Load(app.PaymentRef.Id);
						pay.Focus = PaymentFocusEnum.OrderLinks;
						foreach (var ol in pay.OrderLinks)
						{
							var salesDocPayments = new SalesDocPayments(AppSession, ol.TranType, ol.DocNo, DB);
							salesDocPayments.UpdateSalesDocPaidAmountAndStatus(true, true);
						}
						pay.Focus = PaymentFocusEnum.SalesDocs;
						foreach (var sd in pay.SalesDocLinks)
						{
							var salesDocPayments = new SalesDocPayments(AppSession, sd.TranType, sd.DocNo, DB);
							salesDocPayments.UpdateSalesDocPaidAmountAndStatus(true, true);
						}
					}
					else //If choice was to CreateCredits, create the Credit for this Payment
					{
						var rw = new ReturnCreditWrapper(AppSession);
						rw.Load(app.CustomerLedgerToRef.Id, DB);
						rw.Save(DB);
					}
				}

				PaymentBaseService paymentBaseService = new PaymentBaseService(AppSession);
				paymentBaseService.SyncQProcess(paymentToDelete, false, true);

				return true;
			}
			catch
			{
				throw;
			}
			finally
			{
				DBFunc.HandleCloseConnection(DB);
			}

		}

		public Refund GetUnappliedPayments(Refund data)
		{
			// The using block disposes the connection when reading ends, whether DB was opened
			// here or set earlier.
			if (DB == null)
				DB = AppSession.GetDBContext();

			using (DB.Connection)
			{
				// The procedure is given the customer Id and the Refund record type.
				using (var reader = DB.ExecReader(string.Format("EXEC sp_GetPaymentToLinkToDoc_ELVODEX {0},{1}", data.CustomerRef.Id, (int)RecordTypeEnum.Refund)))
				{
					while (reader.Read())
					{
						RecordTypeEnum recordType = (RecordTypeEnum)DBFunc.DBInt16Value(reader, "TranType");
						CustomerLedgerAppliedRefundPaymentMultiple customerLedger = new CustomerLedgerAppliedRefundPaymentMultiple();
						customerLedger.PrepareForEdit(recordType);
						customerLedger.Id = DBFunc.DBInt32Value(reader, "ID");
						customerLedger.Amount = DBFunc.DBDecimalValue(reader, "Amount");
						customerLedger.PaymentTranType = recordType;
						customerLedger.PaymentRef = new EntityRef()
						{
							Id = DBFunc.DBInt32Value(reader, "DocNo")
						};
						// Today's date is passed as the fallback for the Date column.
						customerLedger.Date = DBFunc.DBDateValue(reader, "Date", System.DateTime.Now.Date);
						customerLedger.PaymentExchangeRate = DBFunc.DBDecimalValue(reader, "ExchangeRate");
						// The Applied column is negated, so a stored -30 shows as 30.
						customerLedger.AppliedAmount = -DBFunc.DBDecimalValue(reader, "Applied");
						customerLedger.SetForDisplay(false);
						// A row is skipped if a link to the same PaymentRef.Id is already in
						// AppliedTo, so links loaded earlier keep their values.
						if (data.AppliedTo.Where(d => d.PaymentRef.Id == customerLedger.PaymentRef.Id).Count() == 0)
						{
							data.AppliedTo.Add(customerLedger);
						}
					}
				}
			}
			return data;
		}


	}
}
