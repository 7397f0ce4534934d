/*
 * Loads, creates and deletes request-for-quotes headers in the purchase order table. The
 * constructor adds a hidden TranType filter so listings through this service return only quote
 * records. CreateFromSalesOrderBase builds a quote for one sales document and vendor on whatever
 * DB context the caller set, which lets it join SaveBatch's transaction. Delete removes a quote
 * together with its RFQ lines, GetApplicableVendors lists the vendors a stored procedure returns
 * for a sales document, and LoadAll returns a quote with its lines.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace FenneNix
{
    public class QuoteRFQService : DataServiceAttributes<QuoteRFQ>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="session"></param>
        public QuoteRFQService(SessionInfo session) : base(session, "tblPO", "POID", RecordTypeEnum.QuoteRFQ, false)
        {
            // The base may leave DefaultFilters null, so it is created before the TranType filter
            // is added.
            if (DefaultFilters == null)
            {
                DefaultFilters = new List<FilterField>();
            }

            DefaultFilters.Add(new FilterField()
            {
                IsHidden = true,
                Operator = FilterOpEnum.ncEqualTo,
                PropertyName = "TranType",
                FilterValueArray = ((int)RecordTypeEnum.QuoteRFQ).ToString(),
                FieldType = DataTypeEnum.ncInt
            });
        }

        /// <summary>
        /// AppSession is assigned before LoadItems because the item service is built from it.
        /// </summary>
        public QuoteRFQ LoadAll(int docNo)
        {
            QuoteRFQ obj = base.Load(docNo);
            obj.IsNew = false;
            obj.AppSession = AppSession;
            obj.LoadItems();
            return obj;
        }

        public List<EntityRef> GetApplicableVendors(int soid, RecordTypeEnum soTranType)
        {
            var vendors = new List<EntityRef>();
            string sqlVendor = String.Format("sp_GetVendorsForSaleOrderItemRFQ_ELVODEX {0},{1}", soid, (int)soTranType);
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                using (SqlDataReader dr = DB.ExecReader(sqlVendor))
                {
                    while (dr.Read())
                    {
                        var item = new EntityRef()
                        {
                            Id = DBFunc.DBInt32Value(dr, "NCVendorID", 0),
                            Name = DBFunc.DBStringValue(dr, "Name", "")
                        };
                        vendors.Add(item);
                    }
                }
            }
            return vendors;
        }

        internal QuoteRFQ CreateFromSalesOrderBase(int soid, RecordTypeEnum soTranType, int vendorId)
        {
            #region verify duplicate

            // Uses DB as the caller set it, without assigning a context, so it runs on the
            // caller's connection and transaction. Any RFQ line for this sales document, type and
            // vendor means the vendor already has a quote, and creation is refused with the
            // DuplicateItem message.
            var rows =
                Convert.ToInt32(
                    DB.ExecScalar(String.Format(
                        "select count(*) from [tblSaleOrderItemRFQ] where [RFQSOID]= {0} and [RFQSOTranID]= {1} and RFQVendorID = {2}",
                        soid, (int)soTranType, vendorId)));
            if (rows != 0)
            {
                throw new System.Exception(Resources.ValidationErrors.DuplicateItem);
            }

            #endregion

            #region initialize quote

            var statusService = new DocStatusService(AppSession);
            // The new quote gets the default document status configured for the quote type.
            DocStatus docStatus = statusService.LoadDefault(RecordTypeEnum.QuoteRFQ);

            QuoteRFQ q = new QuoteRFQ();
            var intervalInfo = new DateIntervalInfo(AppSession);
            intervalInfo.InitializeDates(q);
            q.IsNew = true; //mark as new doc that will be saved in new saved initialized in this service
            q.AppSession = AppSession;
            q.VendorRef = new EntityRef()
            {
                Id = vendorId
            };
            q.StatusRef = new EntityRef()
            {
                Id = docStatus.Id
            };
            q.LocationRef = new EntityRef()
            {
                Id = SystemConsts.DefaultLocation
            };

            DocNoHelper helper = new DocNoHelper(AppSession);
            // The number is taken before Save and the sequence is updated only after Save
            // succeeds; it is the purchase-order sequence that receives the number.
            q.DocNo = helper.GetDocNo(true, 0, RecordTypeEnum.QuoteRFQ);
            Save(q);
            helper.SetNextDocNo(RecordTypeEnum.PurchaseOrder, q.DocNo);
            q.IsNew = false; //reset

            #endregion

            return q;
        }

        #region override

        /// <summary>
        /// Opens its own context and transaction; the header is deleted first, then every RFQ line
        /// whose POID equals the id, and a failure in either rolls both back and rethrows.
        /// </summary>
        public override bool Delete(int id)
        {
            DB = AppSession.GetDBContext();
            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                base.Delete(id);
                DB.ExecNonQuery(string.Format("delete from tblSaleOrderItemRFQ where POID = {0}", id));

                DB.CommitTransaction();
                return true;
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
        }

        #endregion
    }
}
