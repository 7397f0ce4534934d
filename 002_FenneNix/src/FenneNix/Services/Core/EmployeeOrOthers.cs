/*
 * Employee-or-other-name entity: a person record with name parts, contact details, an employee
 * flag and an optional link to a costing item, mapped to columns by NC attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Xml.Serialization;

namespace FenneNix {
    /// <summary>
    /// Lists show Name as text and Id as value.
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class EmployeeOrOtherName : AOSimpleSyncedEntity {
        /// <summary>
        /// New records start as active employees; EmployeeOrOtherNameService.IsEmployee likewise
        /// answers true when it finds no row.
        /// </summary>
        public EmployeeOrOtherName() {
            IsEmployee = true;
            IsActive = true;
        }
        /// <summary>
        /// Id is stored in NCEmployeeID, the same key the service queries.
        /// </summary>
        [NCColumn(Name = "NCEmployeeID")]
        public override int Id {
            get => base.Id;
            set => base.Id = value;
        }

        /// <summary>
        /// Created and modified timestamps map to the TimeCreated and TimeModified columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo {
            get => base.RecordInfo;
            set => base.RecordInfo = value;
        }
        /// <summary>
        /// Name is the only field here with a length limit (50). Together with FirstName and
        /// LastName, it is one of three required fields, and empty strings fail because
        /// AllowEmptyStrings is false. Name is also the value that Save copies into SalesRep.
        /// </summary>
        [NCColumn(Name = "Name")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public override string Name { get; set; }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string Salutation { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string FirstName { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string MiddleName { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string LastName { get; set; }
        /// <summary>
        /// BirthDate is nullable, so an unknown date stays null rather than taking
        /// DateTime.MinValue.
        /// </summary>
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public DateTime? BirthDate { get; set; }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string Gender { get; set; }

        /// <summary>
        /// Property and column names differ for these fields: Address1 and Address2 map to Addr1
        /// and Addr2, and Email maps to EMail.
        /// </summary>
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCColumn(Name = "Addr1")]
        public string Address1 { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCColumn(Name = "Addr2")]
        public string Address2 { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string City { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string State { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string PostalCode { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string Phone { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string Mobile { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCColumn(Name = "EMail")]
        public string Email { get; set; }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public bool IsEmployee { get; set; }

        /// <summary>
        /// Optional costing item, declared as a left join against ItemInventory that matches
        /// CostingItemID to NCItemInventoryID and uses FullName as the shown name.
        /// </summary>
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "CostingItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        public EntityRef CostingItemRef { get; set; }
    }
}
