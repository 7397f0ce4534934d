/*
 * Defines the lead record, sharing the customer base type but flagged with IsLead set to true in
 * both constructors. It adds a status reference joined to the LeadStatus table and re-declares
 * ProxyRef only to attach lead-specific join metadata.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>
    /// Lead is a prospective customer, most data elements align with Customer Data Object
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class Lead : CustomerBase
    {
        /// <summary>
        /// Only IsLead is set; none of Customer's other defaults are applied.
        /// </summary>
        public Lead() { IsLead = true; }
        public Lead(SessionInfo session) : base(session) { IsLead = true; }

        [Display(ResourceType = typeof(PropertyNames), Name = "LeadStatusRef")]
        [NCJoinField(TableName = "LeadStatus", ForeignKey = "LeadStatus", PrimaryKey = "ID", PrimaryName = "Name",
                     Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.LeadStatus)]
        public EntityRef LeadStatusRef { get; set; }

        #region ProxyStuff

        /// <summary>
        /// Same join to the Customer table as Customer's ProxyRef, but typed as a Lead record and
        /// without an external id column.
        /// </summary>
        [NCJoinField(TableName = "Customer", ForeignKey = "Proxy",
           PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Lead)]
        [Display(ResourceType = typeof(PropertyNames), Name = "ProxyRef")]
        public override EntityRef ProxyRef
        {
            get { return base.ProxyRef; }
            set { base.ProxyRef = value; }
        }
        #endregion
    }
}
