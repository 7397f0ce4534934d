/*
 * Maps the CustomerLedger table to an entity, with each row identified by DocNo and TranType, and
 * provides a service that loads or deletes entries by that pair.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{

    public class CustomerLedger : IAORecord
    {

        public CustomerLedger()
        {
            RecordInfo = new RecordInfoDetail();
        }

        [NCColumn(Name = "ID")]
        public int Id { get; set; }
       
        public int DocNo { get; set; }

        public RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// Joins Customer on CustomerID = NCCustomerID and shows the customer's FullName.
        /// </summary>
        [NCJoinField(TableName = "Customer", ForeignKey = "CustomerID", PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner)]
        public EntityRef CustomerRef { get; set; }

  
       

        [NCColumn(Name = "EntryDate")]       
        public System.DateTime Date { get; set; }

        [System.ComponentModel.DataAnnotations.UIHint("Amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Record Info Object
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "DateCreated", ModifiedDate = "DateLastModified", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
        public RecordInfoDetail RecordInfo { get; set; }

        /// <summary>
        /// Loaded for display but never written back.
        /// </summary>
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Amount")]
        public decimal ExchangeGainOrLoss { get; set; }


    }

    public class CustomerLedgerService : DataServiceAttributes<CustomerLedger>
    {
        
        public CustomerLedgerService(SessionInfo session) : base(session, "CustomerLedger", "ID", RecordTypeEnum.CustomerLedger, true) { }

        public CustomerLedger Load(int docNo, RecordTypeEnum tranType)
        {
            List<FilterField> ff = new List<FilterField>();
            // Both filters must match, so this returns the entry for one document number and
            // transaction type.
            ff.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = docNo.ToString() });
            ff.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = string.Format("{0}", (int)tranType) });
            
            return Load(ff);
        }

        public bool Delete(int docNo, RecordTypeEnum tranType)
        {
            if (DB == null) { DB = AppSession.GetDBContext(); }
            try
            {
                // Deletes every row with this DocNo and TranType; true is returned whenever no
                // exception is thrown, even if nothing was deleted.
                string sql = string.Format(" delete from {0} where DocNo = {1} and TranType = {2}", TableName, docNo, (int)tranType);
                DB.ExecNonQuery(sql);
                return true;
            }
            finally
            {
                // The connection is closed through the helper on both success and failure.
                DBFunc.HandleCloseConnection(DB);
            }

        }
    }
}
