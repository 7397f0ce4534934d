/*
 * Defines payment terms mapped to the Term table, with validation ranges for due and discount
 * days. It also provides a service that loads terms and can read a term's stored pay type
 * directly. ShipDocHelper.CanChangeTerms loads terms through this service and compares their
 * PayType values to decide whether a document may switch terms.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Term : AOSimpleSyncedEntity
    {
        /// <summary>
        /// New terms default to the accounts-receivable pay type and the Standard type.
        /// </summary>
        public Term()
        {
            PayType = TermPayTypeEnum.AccountsRec;
            Type = TermTypeEnum.Standard;
        }
        [NCColumn(Name = "NCTermID")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override RecordInfoDetail RecordInfo
        {
            get
            {
                return base.RecordInfo;
            }
            set
            {
                base.RecordInfo = value;
            }
        }

        /// <summary>
        /// Separate left joins to the Account table give the AR and AP accounts, each with the
        /// account type as its description.
        /// </summary>
        [NCJoinField(TableName = "Account", ForeignKey = "AccountID", PrimaryKey = "NCAccountID",
             PrimaryName = "FullName",PrimaryDesc = "AccountType", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ARAccountRef { get; set; }

        [NCJoinField(TableName = "Account", ForeignKey = "AccountsPayID", PrimaryKey = "NCAccountID",
             PrimaryName = "FullName", PrimaryDesc = "AccountType",Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef APAccountRef { get; set; }

        /// <summary>
        /// PayType is stored in the TermType column, which GetTermType reads back as an int.
        /// </summary>
        [NCColumn(Name = "TermType")]
        [Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(PropertyNames))]
        public TermPayTypeEnum PayType { get; set; }

        /// <summary>
        /// Discount percent is required and must lie between 0 and 100.
        /// </summary>
        [Required(AllowEmptyStrings=false,ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Range(0, 100, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Percent")]
        public decimal DiscountPct { get; set; }

        /// <summary>
        /// Day counts may be null and are limited to 0 through 365, while the day-of-month fields
        /// allow 1 through 31.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, 365, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        public short? StdDueDays { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, 365, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        public short? StdDiscountDays { get; set; }


        [Display(ResourceType = typeof(PropertyNames))]
        [Range(1, 31, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "DayOfMonth")]
        public short? DayOfMonthDue { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, 365, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        public short? DueNextMonthDays { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Range(1, 31, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "DayOfMonth")]
        public short? DiscountDayOfMonth { get; set; }

        /// <summary>
        /// Type is stored in the QBTermType column, separately from PayType.
        /// </summary>
        [NCColumn(Name = "QBTermType")]
        [Display(ResourceType = typeof(PropertyNames))]
        public TermTypeEnum Type { get; set; }
    }

    public class TermService : DataServiceAttributes<Term>
    {
        public TermService(SessionInfo session)
            : base(session, "Term", "NCTermID", RecordTypeEnum.Term, true)
        {
        }
        /// <summary>
        /// Reads the raw TermType value without loading the whole term, reusing the service's DB
        /// context when one is set. On failure, an open transaction is rolled back before the
        /// exception is rethrown, and the connection is released either way. A null scalar result
        /// converts to 0.
        /// </summary>
        public int GetTermType(int termId)
        {
            if (DB == null)
                DB = AppSession.GetDBContext();
            int termType = 0;
            try
            {
                DB.OpenConnection();

                string sql = string.Format(@"Select TermType from [{0}] Where NCTermID = {1}", TableName, termId);
                termType = Convert.ToInt32(DB.ExecScalar(sql));
            }
            catch
            {

                if (DB.HasTransaction)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return termType;
        }
    }
}
