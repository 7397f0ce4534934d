/*
 * Reads and writes request-for-quote lines in the RFQ item table. List runs one of two stored
 * procedures, by quote number or by sales document and vendor, and builds items with cost, price
 * and quantity converted for display. GetItemsList chooses the exchange rate from the vendor's or
 * the quote's currency before calling List. SaveBatch takes the edited lines back and, inside one
 * transaction, creates or loads the quote, saves or deletes lines, pushes selected costs and
 * prices to the sales order and updates the quote total. A second List overload narrows the
 * attribute-driven listing to lines tied to one linked purchase order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    //CQ28626
    public class QuoteRFQItemService : DataServiceAttributes<QuoteRFQItem>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="session"></param>
        public QuoteRFQItemService(SessionInfo session)
            : base(session, "tblSaleOrderItemRFQ", "RFQItemID", RecordTypeEnum.QuoteRFQItem, true)
        {
        }

        #region List

        /// <summary>
        /// Caller gives either poid, or soid with tranType and vendorId; soid without a tranType or
        /// without a vendorId throws InvalidOperationException. When poid is set it takes
        /// precedence and the other arguments are ignored.
        /// </summary>
        internal List<QuoteRFQItem> List(decimal exchangeRate, int? poid = null, int? soid = null, RecordTypeEnum tranType = RecordTypeEnum.None,
            int? vendorId = null)
        {
            // Used only to hand out temporary ids to rows that have no stored one.
            Random r = new Random();
            List<QuoteRFQItem> list = new List<QuoteRFQItem>();
            if (soid.HasValue && tranType == RecordTypeEnum.None)
            {
                throw new InvalidOperationException();
            }

            if (soid.HasValue && !vendorId.HasValue)
            {
                throw new InvalidOperationException();
            }
            
            string sql;
            // The literal text "null" goes into the procedure call for any argument that is
            // absent.
            string strSoOrQuoteDocNo = "null";
            string strSoOrQuoteTranType = "null";
            string strVendorId = "null";

            if (poid.HasValue)
            {
                sql = String.Format("sp_GetSaleOrderItemRFQByPOID_ELVODEX {0}",
                    poid.Value);
            }
            else
            {
                // Argument order is vendor, sales document number, then transaction type.
                sql = String.Format("sp_GetSaleOrderItemBySOIDandVendorId_ELVODEX {0},{1},{2}",
                vendorId.HasValue ? vendorId.Value.ToString() : strVendorId ,
                soid.HasValue ? soid.Value.ToString() : strSoOrQuoteDocNo,
                soid.HasValue ? ((int) tranType).ToString() : strSoOrQuoteTranType 
                );
            }
            
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                using (SqlDataReader dr = DB.ExecReader(sql))
                {
                    while (dr.Read())
                    {
                        QuoteRFQItem item = new QuoteRFQItem()
                        {
                            Id = DBFunc.DBInt32Value(dr, "Id", 0),
                            RFQSOID = DBFunc.DBInt32Value(dr, "SOISOID", 0),
                            RFQSOTranID = DBFunc.DBInt16Value(dr, "SOISOTranTypeID", 0),
                            POID = DBFunc.DBInt32ValueN(dr, "POID", null),
                            RFQVendorID = DBFunc.DBInt32ValueN(dr, "RFQVendorID", null),
                            IsSelected = DBFunc.DBBoolValue(dr, "RFQIsSelected", false),
                            RFQSOItemDispOrder = DBFunc.DBInt16Value(dr, "SOIDisplayOrder", 0),
                            UomConversionRate = DBFunc.DBDecimalValue(dr, "ConvRate", 0),
                            LineNo = DBFunc.DBInt16Value(dr, "LineNo", 0),
                            ItemRef = new EntityRef()
                            {
                                Id = DBFunc.DBInt32Value(dr, "SOIItemID", 0),
                                Name = DBFunc.DBStringValue(dr, "FullName", ""),
                            },
                            Description = DBFunc.DBStringValue(dr, "PurchaseDesc", ""),
                            UomRef = new EntityRef()
                            {
                                Id = DBFunc.DBInt32Value(dr, "UOMId", 0),
                                Name = DBFunc.DBStringValue(dr, "UOMShort", "")
                            },
                            SOIIndex = DBFunc.DBInt32Value(dr, "SOICntr", 0)


                        };

                        // Values arrive in stored units and currency and are converted with the
                        // line's conversion rate and the caller's exchange rate; SaveBatch
                        // converts Cost and Price back with GetSaveAmount.
                        item.Price = ConversionsHelper.GetDisplayAmount(item.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOIPrice", 0), exchangeRate);
                        item.Cost = ConversionsHelper.GetDisplayAmount(item.UomConversionRate, DBFunc.DBDecimalValue(dr, "RFQCost", 0), exchangeRate);
                        item.Quantity = ConversionsHelper.GetDisplayQty(item.UomConversionRate, DBFunc.DBDecimalValue(dr, "Qty", 0));

                        // Id 0 means the row has no stored RFQ line yet. Such rows start excluded
                        // and marked new, and get a temporary id not already used in this list so
                        // every row in the result has a distinct nonzero id.
                        if (item.Id == 0)
                        {
                            item.IsIncluded = false;
                            item.IsNew = true;
                            while (item.Id == 0)
                            {
                                // Next(0, 10000) yields 0 to 9999; drawing 0 or an id already in
                                // the list leaves Id at 0 and the loop draws again.
                                int newId = r.Next(0, 10000);
                                if (list.Where(i => i.Id == newId).Count() == 0)
                                {
                                    item.Id = newId;
                                }
                            }
                        }
                        else
                        {
                            item.IsIncluded = true;
                        }

                        list.Add(item);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// poid 0 creates a new quote for the sales document and vendor, otherwise the existing
        /// quote is loaded and statusId is applied at the end. Everything runs on one DB context
        /// and transaction; any exception rolls back and is rethrown.
        /// </summary>
        public QuoteRFQ SaveBatch(int soid, RecordTypeEnum soTranType, int vendorId, int poid, int statusId, 
            List<QuoteRFQItem> items)
        {
            DB = AppSession.GetDBContext();
            QuoteRFQService svc = new QuoteRFQService(AppSession);
            // Sharing DB lets CreateFromSalesOrderBase and the sales-order-line updates run inside
            // this transaction.
            svc.DB = DB;
            QuoteRFQ target = null;
            dynamic soiSVC = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
            soiSVC.DB = DB; 

            DB.OpenConnection();
            DB.StartTransaction();
            try
            {
                if (poid != 0)
                {
                    target = svc.Load(poid);
                }
                else
                {
                    target = svc.CreateFromSalesOrderBase(soid, soTranType, vendorId);
                }

                foreach (QuoteRFQItem i in items)
                {
                    // Cost is converted to stored units on the item itself, so the caller's
                    // objects hold stored costs afterwards and the total below is computed from
                    // them.
                    i.Cost = ConversionsHelper.GetSaveAmount(i.UomConversionRate, i.Cost, target.ExchangeRate);
                    // Every line, included or not, is stamped with the quote number and vendor
                    // before the include check.
                    i.POID = target.DocNo;
                    i.RFQVendorID = target.VendorRef.Id;
                    if (i.IsIncluded)
                    {
                        if (i.IsNew)
                        {
                            // The temporary id from List is cleared before the line is saved.
                            i.Id = 0;
                        }
                        this.Save(i);

                        // A selected quote line copies its cost and price, both in stored units,
                        // onto the sales-order line found through SOIIndex as StdCost and Price.
                        if (i.IsSelected)
                        {
                            //Update sale order with the Cost/Price.
                            decimal cost = i.Cost;
                            decimal price = ConversionsHelper.GetSaveAmount(i.UomConversionRate, i.Price, target.ExchangeRate);

                            var dic = new Dictionary<string, object>();
                            dic.Add("StdCost",cost);
                            dic.Add("Price",price);

                            soiSVC.UpdateMultiple(i.SOIIndex, dic);

                            // Keeps one selected vendor per sales-order line by clearing
                            // RFQIsSelected on other vendors' rows for the same document, type,
                            // item and display order. It uses the soid, soTranType and vendorId
                            // arguments, so these must be correct even when an existing quote is
                            // loaded.
                            string sqlString =
                         string.Format(
                            "UPDATE [tblSaleOrderItemRFQ] SET [RFQIsSelected] = 0 " +
                            " WHERE  [RFQSOID] = {0} AND [RFQSOTranID] = {1} AND [RFQSOItemID] = {2} AND [RFQSOItemDispOrder] = {3} " +
                            " AND [RFQVendorID] <> {4}"
                            ,
                             soid, (int)soTranType, i.ItemRef.Id, i.RFQSOItemDispOrder, vendorId);
                            DB.ExecNonQuery(sqlString);
                           
                        }
                    }
                    else
                    {
                        // Excluded lines that were never stored are simply skipped.
                        if (!i.IsNew)
                            this.Delete(i.Id);
                    }
                }

                // Sum over included lines only, e.g. quantities 3 and 2 at costs 4 and 5 give 22.
                decimal total = items.Where(i => i.IsIncluded).Sum(s => s.Quantity * s.Cost);
                var values = new Dictionary<string, object>();
                values.Add("TotalAmount", total);
                // A new quote keeps the default status set when it was created.
                if (poid != 0)
                {
                    values.Add("StatusRef", statusId);
                }

                svc.UpdateMultiple(target.DocNo, values);
                if (DB.HasTransaction)
                    DB.CommitTransaction();

                return target;
            }
            catch
            {
                if (DB.HasTransaction)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                // Runs after both commit and rollback.
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Rate stays 1 when the vendor has no currency or currency id 0; otherwise that currency's
        /// current rate is used.
        /// </summary>
        public List<QuoteRFQItem> GetItemsList(int soOrQuoteDocNo, RecordTypeEnum soOrQuoteTranType, int vendorId )
        {
            var vendor = new VendorService(AppSession).Load(vendorId);
            decimal vExchagneRate = 1; //default value. Vendor is in LC.
            if (vendor.CurrencyRef != null && vendor.CurrencyRef.Id != 0)
            {
                var currency = new CurrencyService(AppSession).Load(vendor.CurrencyRef.Id);
                vExchagneRate = currency.ExchangeRate;
            }
            return List(vExchagneRate, soid: soOrQuoteDocNo, tranType: soOrQuoteTranType, vendorId: vendorId);
        }

        /// <summary>
        /// Uses the rate stored on the quote itself rather than the currency's current rate.
        /// </summary>
        public List<QuoteRFQItem> GetItemsList(int poid)
        {
            var qRFQ = new QuoteRFQService(AppSession).Load(poid);
            decimal vExchagneRate = 1; //default value. Vendor is in LC.
            if (qRFQ.CurrencyRef != null && qRFQ.CurrencyRef.Id != 0)
            {
                vExchagneRate = qRFQ.ExchangeRate;
            }
            return List(vExchagneRate, poid: poid);
        }

        /// <summary>
        /// Filters on the linked target's document number, transaction type, line number or step
        /// id, and on the item, using the generic attribute-driven List.
        /// </summary>
        public List<QuoteRFQItem> List(LinkedPO linkedPO)
        {
            List<FilterField> filters = new List<FilterField>();

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "RFQSOID",
                FilterValueArray = linkedPO.TargetInfo.DocNo.ToString(),
                FieldType = DataTypeEnum.ncInt
            });

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "RFQSOTranID",
                FilterValueArray = string.Format("{0}", (int)linkedPO.TargetInfo.TranType),
                FieldType = DataTypeEnum.ncInt
            });

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "RFQSOItemDispOrder",
                FilterValueArray = linkedPO.TargetInfo.LineNoOrStepId.ToString(),
                FieldType = DataTypeEnum.ncInt
            });

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "ItemRef.Id",
                FilterValueArray = linkedPO.ItemRef.Id.ToString(),
                FieldType = DataTypeEnum.ncInt
            });

            return List(filters, null, "");
        }
        #endregion

    }
}
