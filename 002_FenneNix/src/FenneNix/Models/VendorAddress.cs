/*
 * Address models for vendor and saved addresses, built as a chain of inheritance. PhysicalAddress
 * holds the street, locality and country fields with display orders 1 to 8. Address adds contact
 * fields with orders 9 to 13 and 15, plus two flags. SavedAddress adds identity and status and
 * re-declares every inherited field, and VendorAddress ties the result to one vendor. Each
 * inherited field is virtual, so a subclass overrides it only to attach its own attributes while
 * the value still lives in the base auto-property. AddressContact stands apart, carrying just the
 * contact strings with no length limits or ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    /// <summary>
    /// Contact-only model: unlike Address it carries no StringLength limits, so values of any
    /// length pass validation here.
    /// </summary>
    public class AddressContact : IAdddressContact
    {
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Tel")]
        public string Phone { get; set; }
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Tel")]
        public string AltPhone { get; set; }
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Fax { get; set; }
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Email")]
        public string Email { get; set; }
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Contact { get; set; }
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string AltContact { get; set; }

    }

    /// <summary>
    /// Street and locality fields, each capped at 50 characters by StringLength; each is virtual so
    /// SavedAddress can re-annotate it.
    /// </summary>
    public class PhysicalAddress : IPhysicalAddress
    {
        /// <summary>
        /// NCDisplayOrder values 1 to 8 fix the order of the physical fields; Address continues the
        /// sequence from 9.
        /// </summary>
        [NCDisplayOrder(Order=1)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Addr1 { get; set; }

        [NCDisplayOrder(Order=2)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("address-line1")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Addr2 { get; set; }

        [NCDisplayOrder(Order=3)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Addr3 { get; set; }

        [NCDisplayOrder(Order=4)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Addr4 { get; set; }

        [NCDisplayOrder(Order = 5)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string City { get; set; }

        [NCDisplayOrder(Order = 6)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string State { get; set; }

        [NCDisplayOrder(Order=7)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Zip { get; set; }

        [NCDisplayOrder(Order=8)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Country { get; set; }
    }

    /// <summary>
    /// Combines the physical fields with contact fields, implementing IAdddressContact through its
    /// own virtual properties rather than by reusing AddressContact.
    /// </summary>
    public class Address : PhysicalAddress, IAdddressContact
    {
        /// <summary>
        /// UpdateCustomerRecord starts false, the same as the bool default but set explicitly; a
        /// caller must opt in by setting it.
        /// </summary>
        public Address()
        {
            UpdateCustomerRecord = false;
        }
        [NCDisplayOrder(Order=11)]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Tel")]
        public virtual string Phone { get; set; }

        [NCDisplayOrder(Order=12)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Tel")]
        public virtual string AltPhone { get; set; }

        [NCDisplayOrder(Order=13)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Fax { get; set; }

        /// <summary>
        /// Email allows up to 1023 characters, while the other string fields in this hierarchy stop
        /// at 50. It is also checked by the Email attribute, whose failure reports the Email
        /// message from ValidationErrors.
        /// </summary>
        [NCDisplayOrder(Order=15)]
        [UIHint("Email")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(1023, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Email(ErrorMessageResourceName = "Email", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Email { get; set; }

        /// <summary>
        /// Display orders here run Contact 9, AltContact 10, Phone 11, AltPhone 12, Fax 13 and
        /// Email 15. As a result, the contact names sort ahead of the phone numbers even though
        /// they are declared after them.
        /// </summary>
        [NCDisplayOrder(Order=9)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string Contact { get; set; }

        [NCDisplayOrder(Order=10)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual string AltContact { get; set; }

        /// <summary>
        /// Marked excluded from load, save, role and import, so it acts as a per-request choice
        /// rather than stored address data.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromRole]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public virtual bool UpdateCustomerRecord { get; set; }

        /// <summary>
        /// IsForTxn carries the same load, save and import exclusions and is also excluded from
        /// layout; as a plain bool it defaults to false.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [NCExcludeFromImport]
        public virtual bool IsForTxn { get; set; }
    }

    /// <summary>
    /// Persisted address with its own Id, Name and status flags. It overrides each inherited field
    /// only to attach an NCColumn name with the Add prefix (AddAddr1, AddCity and so on). The
    /// getters and setters forward to base, so a value set through an Address reference reads back
    /// the same through SavedAddress.
    /// </summary>
    public class SavedAddress : Address, IAORecord
    {
        /// <summary>
        /// New saved addresses start active; IsPrimary stays false until set.
        /// </summary>
        public SavedAddress()
        {
            IsActive = true;
        }

        /// <summary>
        /// Virtual so VendorAddress can map it to a different column and mark it read-only.
        /// </summary>
        public virtual int Id { get; set; }

        /// <summary>
        /// Name is the only Required field in this class. DataAnnotations rejects a null, empty or
        /// whitespace value for it, and the length is held to 50 characters.
        /// </summary>
        [NCColumn(Name = "AddTitle")]
        [NCExcludeFromParentRendering]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Name { get; set; }

        /// <summary>
        /// Each override below restates the base validation and display attributes next to its
        /// NCColumn name but omits NCDisplayOrder, and stores nothing itself.
        /// </summary>
        [NCColumn(Name = "AddAddr1")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override string Addr1 { get => base.Addr1; set => base.Addr1 = value; }
        
        [NCColumn(Name="AddAddr2")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("address-line1")]
        public override string Addr2 { get => base.Addr2; set => base.Addr2 = value; }
        
        [NCColumn(Name="AddAddr3")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override string Addr3 { get => base.Addr3; set => base.Addr3 = value; }
        
        [NCColumn(Name="AddAddr4")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override string Addr4 { get => base.Addr4; set => base.Addr4 = value; }
        
        [NCColumn(Name="AddCity")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string City { get => base.City; set => base.City = value; }
        
        [NCColumn(Name="AddState")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string State { get => base.State; set => base.State = value; }
        
        [NCColumn(Name="AddZip")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string Zip { get => base.Zip; set => base.Zip = value; }
        
        [NCColumn(Name="AddCountry")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string Country { get => base.Country; set => base.Country = value; }
        
        [NCColumn(Name="AddContact")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string Contact { get => base.Contact; set => base.Contact = value; }
        
        [NCColumn(Name="AddAltContact")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override string AltContact { get => base.AltContact; set => base.AltContact = value; }
        
        [NCColumn(Name="AddPhone")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Tel")]
        public override string Phone { get => base.Phone; set => base.Phone = value; }
        
        [NCColumn(Name="AddAltPhone")]
        [UIHint("Tel")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override string AltPhone { get => base.AltPhone; set => base.AltPhone = value; }
        
        [NCColumn(Name="AddFax")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string Fax { get => base.Fax; set => base.Fax = value; }
        
        /// <summary>
        /// Keeps the 1023-character limit and Email check that Address puts on Email.
        /// </summary>
        [NCColumn(Name="AddEmail")]
        [StringLength(1023, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Email")]
        [Email(ErrorMessageResourceName = "Email", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override string Email { get => base.Email; set => base.Email = value; }

        /// <summary>
        /// IsPrimary and IsActive are marked excluded from import, with VendorAddress and
        /// CustomerAddress listed as the exception record types.
        /// </summary>
        [NCColumn(Name="AddDefault")]
        [NCExcludeFromParentRendering]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromImport(Exceptions = new[] { RecordTypeEnum.VendorAddress, RecordTypeEnum.CustomerAddress})]
        public bool IsPrimary { get; set; }
        
        [NCColumn(Name="AddIsActive")]
        [NCExcludeFromParentRendering]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromImport(Exceptions = new[] { RecordTypeEnum.VendorAddress, RecordTypeEnum.CustomerAddress})]
        public bool IsActive { get; set; }

        /// <summary>
        /// Will only be populated if IsForTxn is True for addresses passed in from a Customer or Vendor record
        /// </summary>
        [NCExcludeFromImport(Exceptions = new[] { RecordTypeEnum.VendorAddress, RecordTypeEnum.CustomerAddress})]
        [NCExcludeFromParentRendering]
        public List<CustomFieldData> CustomFields { get; set; }
    }

    /// <summary>
    /// Display hint uses Id as the value and Name as the text, and names VendorRef as the parent
    /// property.
    /// </summary>
    [NCDisplayHint(ValueProperty="Id", TextProperty="Name", ChildOfProperty="VendorRef")]
    public class VendorAddress : SavedAddress
    {
        /// <summary>
        /// VendorRef is created empty rather than left null. Because RequiredAttribute fails only
        /// on null for non-string values, a new instance passes the Required check on VendorRef
        /// even before a vendor Id is set.
        /// </summary>
        public VendorAddress() {
            VendorRef = new EntityRef();
        }
        /// <summary>
        /// Here Id maps to the SeqNo column instead of an inherited mapping and is marked
        /// read-only.
        /// </summary>
        [NCColumn(Name="SeqNo")]
        [NCReadOnly]
        public override int Id { get => base.Id; set => base.Id = value; }

        /// <summary>
        /// Join arguments: this record's VendorID column matches the Vendor table's NCVendorID,
        /// Vendor's Name supplies the display text, and the join type is declared inner.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "Vendor", ForeignKey = "VendorID", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Vendor)]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public EntityRef VendorRef { get; set; }
    }
}
