/*
 * Describes a contact record that belongs to one customer. Attributes on each property give its
 * column name, validation limits, display resources and joins. The constructor gives every new
 * contact an empty customer reference and marks it active. ContactService's raw SQL uses the ID,
 * CustomerID, IsDefault and IsActive columns, which line up with the Id, CustomerRef, IsPrimary
 * and IsActive properties here.
 */
namespace FenneNix
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Collections.Generic;

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name", ChildOfProperty = "CustomerRef")]
    public class Contact : AOEntity, IPerson
    {
        public Contact()
        {
            // CustomerRef is required, and ContactService.Save and Delete read data.CustomerRef.Id
            // directly. It therefore starts as an empty reference rather than null.
            CustomerRef = new EntityRef();
            // New contacts start active. ContactService.Save also forces IsActive on for any
            // contact saved as primary.
            IsActive = true;
        }

        /// <summary>
        /// The override keeps the base storage and only attaches attributes. It maps Id to the ID
        /// column, which ContactService passes as its id column and also names in its hand-written
        /// SQL.
        /// </summary>
        [NCColumn(Name = "ID")]
        [NCReadOnly]
        public override int Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        [NCReportField(Include = false)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "Customer", ForeignKey = "CustomerID", PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Customer)]
        public EntityRef CustomerRef { get; set; }

        /// <summary>
        /// The sales rep is not saved or imported with the contact. The attribute declares it as a
        /// left join to SalesRep, reached through CustomerRef, so the value comes from the
        /// contact's customer.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinedJoinField(TableName = "SalesRep", ForeignKey = "SalesRepRef", 
            PrimaryKey = "NCSalesRepID", PrimaryName = "Name", 
            Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesRep, 
            SourceProperty = "CustomerRef")]    
        public EntityRef SalesRepRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            set
            {
                base.IsActive = value;
            }
        }

        /// <summary>
        /// The contact's display name is stored in the Title column. It is required, may not be
        /// empty, and is limited to 255 characters.
        /// </summary>
        [NCColumn(Name = "Title")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(255, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Name { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(15, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Salutation { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string FirstName { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string MiddleName { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(255, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string LastName{ get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(200, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Email")]
        public string Email { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Tel")]
        public string Phone { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Tel")]
        public string AltPhone { get; set; }

        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Fax { get; set; }

        [NCColumn(Name = "Notes")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Note { get; set; }

        /// <summary>
        /// The address join is keyed both on the address sequence number and on the source customer
        /// id. It is paired to CustomerRef.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCParedJoinField(TableName = "tblAddresses", ForeignKey = "AddressID", PrimaryKey = "AddSeqNo", PrimaryName = "AddTitle", Type = JoinTypeEnum.Left, SourceForeignKey = "CustomerID", SourcePrimaryKey = "AddSourceID", RecordType = RecordTypeEnum.CustomerAddress, PairedToProperty = "CustomerRef")]
        public EntityRef AddressRef { get; set; }
        
        /// <summary>
        /// Address is read-only and never saved. It is filled from the address selected by
        /// AddressRef.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromSave]
        [NCReadOnly]
        [NCJoinAddressExt(PropertyName = "AddressRef", ObjectType = typeof(CustomerAddress))]
        public Address Address { get; set; }

        /// <summary>
        /// IsPrimary is stored in IsDefault. ContactService.Save clears IsDefault on the customer's
        /// other contacts when this is set, and Delete passes the flag on to another active
        /// contact.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn(Name = "IsDefault")]
        public bool IsPrimary { get; set; }

        [NCReadOnly]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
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

        public List<CustomFieldData> CustomFields { get; set; }

        /// <summary>
        /// The getter always returns Contact and the setter discards any assignment. The property
        /// is excluded from save, load and layout.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public virtual RecordTypeEnum RecordType {
            get
            {
                return RecordTypeEnum.Contact;
            }
            set
            {
            }
        }

        /// <summary>
        /// Position is optional and limited to 50 characters.
        /// </summary>
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Position { get; set; }
    }
}
