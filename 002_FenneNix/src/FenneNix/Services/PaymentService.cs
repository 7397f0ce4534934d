/*
 * Keeps customer payments in step with the customer ledger, the links that apply a payment to
 * orders and sales documents, and card gateway transactions, across save, load, void, refund,
 * capture and delete. The public Save validates the payment and may update the customer's stored
 * card, then the internal Save stores the converted amount, charges the gateway when needed,
 * rewrites the ledger row as a negative amount, processes one set of links and runs a sync. Void,
 * RefundPayment, Capture and Delete each start from Load, which fills card info and the link lists
 * they work on. Helper services are handed this service's DB so their work shares one connection,
 * which Save and Delete pass to DBFunc.HandleCloseConnection in their finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using FenneNix.Resources;

namespace FenneNix {
	public class PaymentService : DataServiceAttributes<Payment> {
		/// <summary>
		/// Binds the base data service to the Payment table, keyed on ID, with the Payment record
		/// type.
		/// </summary>
		public PaymentService(SessionInfo session) : base(session, "Payment", "ID", RecordTypeEnum.Payment, true) { }

		/// <summary>
		/// Reads SDQBTxnID from the tblShipDoc row whose SDID and SDTranType match; a null or
		/// DBNull scalar becomes an empty string through Convert.ToString.
		/// </summary>
		public string GetDocExternalTxnId(int docNo, RecordTypeEnum tranType) {
			DB = AppSession.GetDBContext();
			string extTxnId = string.Empty;

			// Disposing DB.Connection at the end of the block closes the connection right after
			// the single scalar read.
			using (DB.Connection) {
				string strSql = "SELECT SDQBTxnID FROM tblShipDoc " +
									" WHERE SDID=" + docNo + " AND SDTranType=" + (int)tranType;
				extTxnId = Convert.ToString(DB.ExecScalar(strSql));
			}

			return extTxnId;
		}

		/// <summary>
		/// Sales orders give true and customer returns give false with no query; any other type
		/// defaults to true and only turns false when the procedure's first row has a term type of
		/// PaidInFullUponOrdering or PaidInFullUponShipping. If the procedure returns no rows, the
		/// result stays true.
		/// </summary>
		public bool ShouldRecordPayment(int docNo, RecordTypeEnum tranType) {
			bool shouldRecord = true;

			if (tranType == RecordTypeEnum.SalesOrder) {
				// always record SO
				shouldRecord = true;
			} else if (tranType == RecordTypeEnum.CustomerReturn) {
				// never record CM
				shouldRecord = false;
			} else {
				// invoice - record if terms is not PaidInFull
				DBConn db = AppSession.GetDBContext();
				String strFxn = string.Empty;

				strFxn = "EXEC sp_GetShipDocQBInfo_QBO " + docNo + "," + (int)tranType + ",0";

				using (db.Connection) {
					using (SqlDataReader dr = db.ExecReader(strFxn)) {
						while (dr.Read()) {
							// A missing TermType value falls back to 1 before the cast to the
							// enum.
							TermPayTypeEnum termType = (TermPayTypeEnum)DBFunc.DBInt32Value(dr, "TermType", 1);
							decimal totalAmt = DBFunc.DBDecimalValue(dr, "SDPaymentAmount", decimal.Zero);

							shouldRecord = termType != TermPayTypeEnum.PaidInFullUponOrdering && termType != TermPayTypeEnum.PaidInFullUponShipping;

							// Only the first row decides the result.
							break;
						}
					}
				}
			}

			return shouldRecord;
		}

		/// <summary>
		/// Validation runs first, so an over-applied payment throws before any customer card data
		/// is written; the internal Save then takes a fresh connection because no DBConn is passed.
		/// </summary>
		public override Payment Save(Payment data) {
			ValidatePayment(data);
			UpdateCustomerCCInfo(data);

			return Save(data, null);
		}

		/// <summary>
		/// Copies the card address, name and expiry onto the customer only when all four conditions
		/// hold: card tender, a card object, the update flag set and a non-zero customer reference.
		/// </summary>
		private void UpdateCustomerCCInfo(Payment payment) {
			if (payment.TenderType == TenderTypeEnum.CreditCard &&
				payment.CreditCard != null &&
				payment.CreditCard.UpdateCustomerCCInfo &&
				!payment.CustomerRef.IsNullOrZero()) {

				CustomerService customerService = new CustomerService(AppSession);
				Customer customer = customerService.Load(payment.CustomerRef.Id);

				customer.CreditCardAddress = payment.CreditCard.CreditCardAddress;
				customer.CreditCardName = payment.CreditCard.CreditCardName;
				customer.ExpMonth = payment.CreditCard.ExpMonth;
				customer.ExpYear = payment.CreditCard.ExpYear;

				// The card number is encrypted and stored only when IsNumber accepts it; any other
				// value leaves the customer's stored number as it was.
				if (ReflectionHelper.IsNumber(payment.CreditCard.CreditCardNo)) {
					customer.CreditCardNo = CryptoHelper.EncryptAOData(payment.CreditCard.CreditCardNo);
				}

				customerService.Save(customer);
			}
		}
        
		/// <summary>
		/// Throws when UnappliedAmount is below zero; exactly zero is accepted.
		/// </summary>
		public void ValidatePayment(Payment data) {
			if (data.UnappliedAmount < decimal.Zero) {
				throw new Exception(ValidationErrors.PaymentOverApplied);
			}
		}

		/// <summary>
		/// An id that Load cannot find (Id 0) returns without doing anything. The payment record is
		/// kept, not deleted: its amounts are zeroed and it is saved with wasVoided set so the sync
		/// step receives the void flag.
		/// </summary>
		public void Void(int id) {
			Payment data = Load(id);

			if (data.Id == 0) {
				return;
			}

			// A payment with an earlier gateway transaction is voided at the gateway first; a
			// declined response throws with the gateway text before any local change is made.
			if (!string.IsNullOrEmpty(data.CreditCard.PrevGatewayTransactionId)) {
				data.CreditCard.GatewayRequestType = GatewayTranTypeEnum.Void;
				GatewayTransactionService gatewayTran = new GatewayTransactionService(AppSession);
				try {
					GatewayTransaction gt = gatewayTran.ProcessPayment(data);
					// don't process voided doc if transaction on gateway failed
					if (!gt.ResponseApproved) {
						throw new Exception(gt.ResponseText);
					}
				} catch {
					throw;
				}
			}

			// Zeroing every applied amount means the link processing in Save writes zero
			// applications for both link sets.
			foreach (CustomerLedgerOrderLinkSalesDoc orderLink in data.OrderLinks) {
				orderLink.AppliedAmount = decimal.Zero;
			}

			foreach (CustomerLedgerAppliedSalesDoc orderLink in data.SalesDocLinks) {
				orderLink.AppliedAmount = decimal.Zero;
			}

			data.Amount = decimal.Zero;

			Save(data, null, true);
		}

		/// <summary>
		/// Builds a new Refund from the payment, settles it at the gateway when the payment went
		/// through one, links it to the payment's ledger row and saves it through RefundService. An
		/// unknown id throws instead of returning.
		/// </summary>
		public Refund RefundPayment(int id) {
			Payment payment = Load(id);

			if (payment.Id == 0) {
				throw new Exception(string.Format(ValidationErrors.IdCannotBeFound, id));
			}

			// create refund object
			Refund data = new Refund();
			ReflectionHelper.CopyCommonProperties(payment, data);
			// The copied Id is cleared so the refund is saved as its own record, not over the
			// payment's id; for id 42 the reference becomes REFUND-42.
			data.Id = 0;
			data.RecordType = RecordTypeEnum.Refund;
			data.Date = AppSession.GetUserCurrentDateTime();
			data.RefNumber = $"REFUND-{id}";

			// The refund takes the currency's current exchange rate, not the payment's rate; the
			// payment's rate travels separately on the link as PaymentExchangeRate.
			if (payment.CurrencyRef != null && payment.CurrencyRef.Id != 0) {
				Currency currency = new CurrencyService(AppSession).Load(payment.CurrencyRef.Id);
				data.ExchangeRate = currency.ExchangeRate;
			}

			// A Credit request is sent for gateway payments; a declined response throws before the
			// ledger lookup or any refund is saved.
			if (!string.IsNullOrEmpty(payment.CreditCard.PrevGatewayTransactionId)) {
				payment.CreditCard.GatewayRequestType = GatewayTranTypeEnum.Credit;
				GatewayTransactionService gatewayTran = new GatewayTransactionService(AppSession);
				try {
					GatewayTransaction gt = gatewayTran.ProcessPayment(payment);
					// don't process refund if transaction on gateway failed
					if (!gt.ResponseApproved) {
						throw new Exception(gt.ResponseText);
					}
				} catch {
					throw;
				}
			}

			// get payment customer ledger
			CustomerLedgerService customerLedgerService = new CustomerLedgerService(AppSession);
			customerLedgerService.DB = DB;
			// The payment's ledger row is found by DocNo equal to the payment Id and TranType
			// equal to its record type, the same key the internal Save writes.
			CustomerLedger paymentCustomerLedger = customerLedgerService.Load($" where {customerLedgerService.TableName}.DocNo = {payment.Id} and {customerLedgerService.TableName}.TranType = {(int)payment.RecordType}");

			// assign refund link
			data.AppliedTo = new List<CustomerLedgerAppliedRefundPaymentMultiple>();
			// The link mirrors the payment with the opposite sign: a payment of 150 gives
			// AppliedToDoc 150, link Amount -150 and refund Amount -150.
			data.AppliedTo.Add(new CustomerLedgerAppliedRefundPaymentMultiple {
				AppliedToDoc = payment.Amount,
				Amount = -payment.Amount,
				PaymentRef = new EntityRef { Id = id },
				CustomerLedgerToRef = new EntityRef { Id = paymentCustomerLedger.Id },
				PaymentExchangeRate = payment.ExchangeRate,
				RefundExchangeRate = data.ExchangeRate,
				PaymentTranType = RecordTypeEnum.Payment
			});
			data.Amount = -payment.Amount;

			RefundService refundService = new RefundService(AppSession);

			return refundService.Save(data, null);
		}

		/// <summary>
		/// Only contacts the gateway when an earlier transaction id exists; nothing is saved
		/// locally, and a declined capture throws with the gateway text.
		/// </summary>
		public void Capture(int id) {
			Payment data = Load(id);

			if (!string.IsNullOrEmpty(data.CreditCard.PrevGatewayTransactionId)) {
				data.CreditCard.GatewayRequestType = GatewayTranTypeEnum.Capture;
				GatewayTransactionService gatewayTran = new GatewayTransactionService(AppSession);
				try {
					GatewayTransaction gt = gatewayTran.ProcessPayment(data);
					// stop if transaction on gateway failed
					if (!gt.ResponseApproved) {
						throw new Exception(gt.ResponseText);
					}
				} catch {
					throw;
				}
			}
		}

		/// <summary>
		/// A new database context is taken when dbPassed is null. The ledger row is looked up by
		/// the payment's Id and record type before any write, and the try block's finally closes DB
		/// whether the save succeeds or throws.
		/// </summary>
		internal Payment Save(Payment data, DBConn dbPassed = null, bool wasVoided = false) {
			if (dbPassed == null) {
				DB = AppSession.GetDBContext();
			}

			CustomerLedgerService customerLedgerService = new CustomerLedgerService(AppSession);
			customerLedgerService.DB = DB;
			CustomerLedger customerLedger = customerLedgerService.Load($" where {customerLedgerService.TableName}.DocNo = {data.Id} and {customerLedgerService.TableName}.TranType = {(int)data.RecordType}");

			try {
				// The entered amount is kept so it can be restored after base.Save; without the
				// restore, the ledger line below would apply GetSaveFX to an amount that was
				// already converted.
				decimal dataAmount = data.Amount;
				decimal fxAmount = ConversionsHelper.GetSaveFX(data.Amount, data.ExchangeRate);
				data.Amount = fxAmount;

				if (data.Id != 0) {
                    // For an existing payment, DocNo and TranType are left out of the base save.
                    ExcludeProperties = new[] { "DocNo", "TranType" };
                }

				data = base.Save(data);

				// The gateway is charged only for a card payment with a gateway reference and no
				// earlier gateway record (PrevGatewayAOId 0). This runs after base.Save, so a
				// decline throws after the payment row is written but before the ledger row, links
				// and sync.
				if (data.PaymentGatewayRef != null && data.PaymentGatewayRef.Id != 0 && data.TenderType == TenderTypeEnum.CreditCard && data.CreditCard.PrevGatewayAOId == 0) {
					GatewayTransactionService gatewayTran = new GatewayTransactionService(AppSession);
					try {
						GatewayTransaction gt = gatewayTran.ProcessPayment(data);
						// stop if transaction on gateway failed
						if (!gt.ResponseApproved) {
							throw new Exception(gt.ResponseText);
						}
					} catch {
						throw;
					}
				}

				data.Amount = dataAmount;
				customerLedger.DocNo = data.Id;
				customerLedger.CustomerRef = data.CustomerRef;
				customerLedger.TranType = data.RecordType;
				// The ledger holds the converted amount negated: if GetSaveFX returns 100, the
				// ledger amount is -100.
				customerLedger.Amount = ConversionsHelper.GetSaveFX(data.Amount, data.ExchangeRate) * (-1);
				customerLedger.Date = data.Date;
				customerLedger = customerLedgerService.Save(customerLedger);

				PaymentBaseService paymentService = new PaymentBaseService(AppSession);

				// Focus chooses which link set is processed; the other list is not touched on this
				// save.
				if (data.Focus == PaymentFocusEnum.OrderLinks) {
					paymentService.ProcessOrderLinks(data.RecordType, data.Id, data.ExchangeRate, customerLedger.Id, DB, data.OrderLinks);
				} else {
					paymentService.ProcessSalesDocLinks(data.RecordType, data.Id, data.ExchangeRate, customerLedger.Id, DB, data.SalesDocLinks);
				}

				// QBO SYNC
				PaymentBaseService qsService = new PaymentBaseService(AppSession);
				// The sync receives the void flag; Delete calls it with the last argument set to
				// true instead.
				qsService.SyncQProcess(data, wasVoided, false);
			} catch {
				throw;
			} finally {
				DBFunc.HandleCloseConnection(DB);
			}

			return data;
		}

		/// <summary>
		/// Loads the payment and its card info on the same DB. The link lists and WasRefunded are
		/// filled only when the payment exists (Id not 0).
		/// </summary>
		public override Payment Load(int id) {
			Payment data = base.Load(id);
            new PaymentBaseService(AppSession) { DB = DB }.PopulateCreditCardInfo(data);
            CustomerLedgerAppliedRefundPaymentService refundService = new CustomerLedgerAppliedRefundPaymentService(AppSession);
			refundService.DB = DB;

			if (data.Id != 0) {
				CustomerLedgerOrderLinkSalesDocService orderLinkService = new CustomerLedgerOrderLinkSalesDocService(AppSession);
				orderLinkService.DB = DB;

				List<FilterField> filterFields = new List<FilterField>();
				filterFields.Add(new FilterField() {
					IsHidden = true,
					PropertyName = "PaymentRefRaw.Id",
					FilterValueArray = id.ToString(),
					FieldType = DataTypeEnum.ncInt
				});
				data.OrderLinks = orderLinkService.List(filterFields);

				// build a list of customer ledger ID's to filter on
				List<string> customerLedgerIDs = new List<string>();

				// order links
				foreach (CustomerLedgerOrderLinkSalesDoc cl in data.OrderLinks) {
					// Each customer ledger id is added once, compared as a string, so an id shared
					// by several links is filtered on only once.
					if (customerLedgerIDs.Where(c => c == cl.CustomerLedgerRef.Id.ToString()).Count() == 0) {
						customerLedgerIDs.Add(cl.CustomerLedgerRef.Id.ToString());
					}
				}

				// sales docs
				filterFields.Clear();
				filterFields.Add(new FilterField() {
					IsHidden = true,
					PropertyName = "PaymentRefRaw.Id",
					FilterValueArray = id.ToString(),
					FieldType = DataTypeEnum.ncInt
				});
				CustomerLedgerAppliedSalesDocService salesDocsService = new CustomerLedgerAppliedSalesDocService(AppSession);
				salesDocsService.DB = DB;
				data.SalesDocLinks = salesDocsService.List(filterFields);

				// sales doc links
				foreach (CustomerLedgerAppliedSalesDoc cl in data.SalesDocLinks) {
					if (customerLedgerIDs.Where(c => c == cl.CustomerLedgerRef.Id.ToString()).Count() == 0) {
						customerLedgerIDs.Add(cl.CustomerLedgerRef.Id.ToString());
					}
				}

				// get refund links
				data.RefundLinks = refundService.GetAndPopulatedRefundAmounts(string.Join(",", customerLedgerIDs), data.OrderLinks.Cast<ICustomerLedgerAppliedRefundAmount>().ToList());
				// The first call fetches refund links for the comma-joined ledger ids, for example
				// "12,15", and fills refund amounts on the order links; this second call reuses
				// those links to fill the sales-doc links.
				refundService.GetAndPopulatedRefundAmounts(data.RefundLinks, data.SalesDocLinks.Cast<ICustomerLedgerAppliedRefundAmount>().ToList());
				// WasRefunded is true as soon as one refund link exists.
				data.WasRefunded = data.RefundLinks.Count != 0;
			}

			return data;
		}

		/// <summary>
		/// Fills only the order links and sales-doc links for data.Id. Unlike Load, the filters
		/// carry no FieldType, the services are not given this DB, and refund links and WasRefunded
		/// are not set.
		/// </summary>
		public void PopulateLinks(Payment data) {
			List<FilterField> filterFields = new List<FilterField>();

			// order links
			CustomerLedgerOrderLinkSalesDocService ordeLinkService = new CustomerLedgerOrderLinkSalesDocService(AppSession);
			filterFields.Add(new FilterField() {
				IsHidden = true,
				PropertyName = "PaymentRefRaw.Id",
				FilterValueArray = data.Id.ToString()
			});

			data.OrderLinks = ordeLinkService.List(filterFields);

			// sd links
			CustomerLedgerAppliedSalesDocService salesDocService = new CustomerLedgerAppliedSalesDocService(AppSession);
			filterFields.Clear();
			filterFields.Add(new FilterField() {
				IsHidden = true,
				PropertyName = "PaymentRefRaw.Id",
				FilterValueArray = data.Id.ToString()
			});

			data.SalesDocLinks = salesDocService.List(filterFields);
		}

		/// <summary>
		/// Adds the customer's open documents to the payment as unapplied candidates. Reuses DB
		/// when already set; the procedure must return order documents first and sales documents
		/// second.
		/// </summary>
		public Payment GetUnappliedDocs(Payment data) {
			if (DB == null) {
				DB = AppSession.GetDBContext();
			}

			using (DB.Connection) {
				String strFxn = string.Format("EXEC sp_GetUnpaidDocsToApplyToPayment_ELVODEX {0}", data.CustomerRef.Id);

				using (SqlDataReader dr = DB.ExecReader(strFxn)) {
					while (dr.Read()) {
						CustomerLedgerOrderLinkSalesDoc d = new CustomerLedgerOrderLinkSalesDoc {
							Id = 0,
							DocNo = DBFunc.DBInt32Value(dr, "DocNo", 0),
							TranType = (RecordTypeEnum)DBFunc.DBInt16Value(dr, "TranType", 0),
							Date = DBFunc.DBDateValue(dr, "Date", DateTime.Now),
							TotalAmount = DBFunc.DBDecimalValue(dr, "TotalAmount"),
							SalesDocExchangeRate = DBFunc.DBDecimalValue(dr, "SalesDocExchangeRate"),
							PaidOrRefundAmount = DBFunc.DBDecimalValue(dr, "PaidOrRefundAmount"),
							RefundAmount = DBFunc.DBDecimalValue(dr, "Rufunded")
						};

						// Totals and paid amounts are converted to display currency and made
						// positive; new candidates start with a zero applied amount.
						d.TotalAmount = Math.Abs(ConversionsHelper.GetDisplayFX(d.TotalAmount, d.SalesDocExchangeRate));
						d.AppliedAmount = decimal.Zero;
						d.PaidOrRefundAmount = Math.Abs(ConversionsHelper.GetDisplayFX(d.PaidOrRefundAmount, d.SalesDocExchangeRate));
						d.RefundAmount = ConversionsHelper.GetDisplayFX(d.RefundAmount, d.SalesDocExchangeRate);

						// A document already linked by DocNo and TranType is skipped, so existing
						// applications and their amounts are kept.
						if (data.OrderLinks.Where(m => m.DocNo == d.DocNo && m.TranType == d.TranType).Count() == 0) {
							data.OrderLinks.Add(d);
						}
					}

					// Moves the reader to the second result set, the sales documents.
					dr.NextResult();

					while (dr.Read()) {
						CustomerLedgerAppliedSalesDoc d = new CustomerLedgerAppliedSalesDoc {
							DocNo = DBFunc.DBInt32Value(dr, "DocNo"),
							TranType = (RecordTypeEnum)DBFunc.DBInt16Value(dr, "TranType"),
							Date = DBFunc.DBDateValue(dr, "Date", DateTime.Now),
							TotalAmount = DBFunc.DBDecimalValue(dr, "TotalAmount"),
							SalesDocExchangeRate = DBFunc.DBDecimalValue(dr, "SalesDocExchangeRate"),
							PaidOrRefundAmount = DBFunc.DBDecimalValue(dr, "PaidOrRefundAmount"),
							CustomerLedgerToRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "ID") },
							RefundAmount = DBFunc.DBDecimalValue(dr, "Rufunded")
						};

						// Customer returns are given a negative sign after the absolute value is
						// taken: a converted total of 80 or -80 becomes -80 for a return and 80
						// for any other type.
						int mult = 1;

						if (d.TranType == RecordTypeEnum.CustomerReturn) {
							mult = -1;
						}

						d.TotalAmount = mult * Math.Abs(ConversionsHelper.GetDisplayFX(d.TotalAmount, d.SalesDocExchangeRate));
						d.PaidOrRefundAmount = mult * Math.Abs(ConversionsHelper.GetDisplayFX(d.PaidOrRefundAmount, d.SalesDocExchangeRate));
						d.AppliedAmount = mult * Math.Abs(ConversionsHelper.GetDisplayFX(d.AppliedAmount, d.SalesDocExchangeRate));
						d.RefundAmount = ConversionsHelper.GetDisplayFX(d.RefundAmount, d.SalesDocExchangeRate);

						if (data.SalesDocLinks.Where(m => m.DocNo == d.DocNo && m.TranType == d.TranType).Count() == 0) {
							data.SalesDocLinks.Add(d);
						}
					}
				}
			}

			return data;
		}

		/// <summary>
		/// Refuses read-only or unprocessable payments. Removes order links, sales-doc links, each
		/// refund link with its refund, the Payment ledger row and the payment row, in that order,
		/// and only then recalculates paid amount and status on every linked document, so the
		/// totals are worked out after the links are gone.
		/// </summary>
		public override bool Delete(int id) {
			Payment data = Load(id);

			if (data.IsReadOnly || !data.CanProcess) {
				throw new Exception(ValidationErrors.PaymentCannotBeDeleted);
			}

			DB = AppSession.GetDBContext();
			CustomerLedgerOrderLinkSalesDocService orderLinkService = new CustomerLedgerOrderLinkSalesDocService(AppSession);
			orderLinkService.DB = DB;
			CustomerLedgerAppliedSalesDocService salesDocService = new CustomerLedgerAppliedSalesDocService(AppSession);
			salesDocService.DB = DB;
			SalesOrderService salesOrderService = new SalesOrderService(AppSession);
			salesOrderService.DB = DB;
			CustomerLedgerService customerLedgerService = new CustomerLedgerService(AppSession);
			customerLedgerService.DB = DB;

			try {
				data.Focus = PaymentFocusEnum.OrderLinks;

				foreach (CustomerLedgerOrderLinkSalesDoc orderLink in data.OrderLinks) {
					orderLinkService.Delete(orderLink.Id);
				}

				data.Focus = PaymentFocusEnum.SalesDocs;

				foreach (CustomerLedgerAppliedSalesDoc orderLink in data.SalesDocLinks) {
					salesDocService.Delete(orderLink.Id);
				}

				RefundService refundService = new RefundService(AppSession);
				refundService.DB = DB;
				CustomerLedgerAppliedRefundPaymentService refundPaymentService = new CustomerLedgerAppliedRefundPaymentService(AppSession);
				refundPaymentService.DB = DB;

				foreach (CustomerLedgerAppliedRefundPayment refundLink in data.RefundLinks) {
					refundPaymentService.Delete(refundLink.Id);
					refundService.Delete(refundLink.RefundRef.Id);
				}

				customerLedgerService.Delete(data.Id, RecordTypeEnum.Payment);

				base.Delete(id);

				// The link lists loaded before the deletes are still in memory and drive the
				// recalculation of each linked sales order.
				foreach (CustomerLedgerOrderLinkSalesDoc orderLink in data.OrderLinks) {
					SalesOrder so = salesOrderService.Load(orderLink.DocNo);
					SalesDocPayments payment = new SalesDocPayments(AppSession, so, DB);
					payment.UpdateSalesDocPaidAmountAndStatus(true, true);
				}

				data.Focus = PaymentFocusEnum.SalesDocs;

				foreach (CustomerLedgerAppliedSalesDoc orderLink in data.SalesDocLinks) {
					// The service is chosen from each link's TranType because sales-doc links can
					// point at different document types; DocRef's id is used when set, otherwise
					// DocNo.
					dynamic salesDocService2 = DataServiceHelper.GetService(orderLink.TranType, AppSession);
					salesDocService2.DB = DB;
					dynamic salesDoc = salesDocService2.Load(orderLink.DocRef.IsNullOrZero() ? orderLink.DocNo : orderLink.DocRef.Id);
					SalesDocPayments payment = new SalesDocPayments(AppSession, salesDoc, DB);
					payment.UpdateSalesDocPaidAmountAndStatus(true, true);
				}

				// QBO SYNC
				PaymentBaseService qsService = new PaymentBaseService(AppSession);
				// The sync runs last with the delete flag set, after all rows are removed and
				// documents recalculated.
				qsService.SyncQProcess(data, false, true);

				return true;
			} catch {
				throw;
			} finally {
				DBFunc.HandleCloseConnection(DB);
			}
		}
	}
}
