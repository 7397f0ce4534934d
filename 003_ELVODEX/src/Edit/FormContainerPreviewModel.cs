/*
 * Builds one sample document of a type chosen at run time and fills it with fixed placeholder
 * values, so the object has realistic content without touching stored records. GetGenericObject
 * creates the instance by reflection, then runs a chain of type tests in which the first matching
 * document type gets its header fields, references, amounts and addresses set. In every branch
 * that sets RecordInfo, the creator written in the initializer is then overwritten with the
 * current session's user name. After the chain, any type that exposes both custom-field properties
 * has its custom fields rebuilt from the schema for its final TranType and filled with default
 * values. The populated object is returned typed as object.
 */
using FenneNix;
using System;
using System.Globalization;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        /// <summary>
        /// Creates an instance of objType and fills it according to its concrete document type.
        /// objType must have a public parameterless constructor, because
        /// Activator.CreateInstance(Type) throws MissingMethodException otherwise and
        /// ArgumentNullException for a null type. A type that matches no branch is returned with
        /// only its constructor defaults, plus custom fields if it exposes both custom-field
        /// properties. The method reads AppSession in every branch that sets RecordInfo and again
        /// in the custom-field step, so the session must be ready before the call.
        /// </summary>
        public object GetGenericObject(Type objType)
        {

            // Only the Transfer branch reads this value, as its TotalWeight. Every other branch
            // leaves it unused.
            int totalWeight = 20;
            // doc is dynamic, so member access on it (TranType, CustomFields, CustomFieldTable) is
            // bound at run time. A type without one of those members fails with a
            // RuntimeBinderException only when that line runs, not at compile time.
            dynamic doc= Activator.CreateInstance(objType);
          
            // The else-if chain stops at the first type that matches. If a type derived from one
            // tested earlier, it would be filled by the earlier branch and never reach its own.
            // Moving a branch therefore changes which values a derived type receives.
            if (doc is SalesOrder)
            {
                // The cast gives compile-time checked assignments for the rest of the branch. docs
                // and doc refer to the same object, so everything set here is visible through doc
                // when the method returns.
                SalesOrder docs = (SalesOrder)doc;

                // This replaces any RecordInfo the constructor created. It has to run before the
                // CreatedBy assignment further down, which writes into this same new object.
                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };


                // The number 123 and the current time are the same header values used by most
                // branches below.
                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.TermRef = new EntityRef()
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };
                // PromiseDate is one day after the current time. It is read from a second
                // DateTime.Now call, so it is one day plus the few ticks between the two calls
                // later than Date.
                docs.PromiseDate = DateTime.Now.AddDays(1);
                docs.SalesRepRef = new EntityRef()
                {
                    Name = "Tom Brady",
                    Id = 1,
                    Description = "this is a sale rep"
                };
                docs.FOB = "WH";
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                // Revision is fixed at 1 here and in every other branch that sets it.
                docs.Revision = 1;
                // This overwrites the CreatedBy set in the initializer above, so the session user
                // is the creator actually shown. If the order were swapped, the initializer would
                // replace this value.
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "Sample Memo";
                // The amounts are arranged to fit together: a subtotal of 100.00 minus a discount
                // of 10.00 gives 90.00, which equals PaidAmount. The 1.00 ship amount is not part
                // of that difference.
                docs.ShipAmount = 1.00M;
                docs.SubTotalAmount = 100.00M;
                docs.DiscountAmount = 10.00M;
                docs.PaidAmount = 90.00M;

                // The SalesOrder branch writes straight into the existing BillAddress and
                // ShipAddress without creating them. The object built by the constructor must
                // already hold non-null addresses, or the first of these writes throws a
                // NullReferenceException.
                docs.BillAddress.Addr1 = "Barber Inc.";
                docs.BillAddress.Addr2 = "101 Willow Greene Drive";
                docs.BillAddress.City = "Linden";
                docs.BillAddress.State = "AL";
                docs.BillAddress.Zip = "36748";
                docs.BillAddress.Addr3 = "C45"; // Mail Station
                docs.BillAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.BillAddress.AltContact = "J.D Jhones";
                docs.BillAddress.AltPhone = "444 444 4444";
                docs.BillAddress.Contact = "J.P Fines";
                docs.BillAddress.Country = "US";
                // This CustomerRef belongs to the address itself. It is separate from the
                // document-level CustomerRef set at the end of this branch.
                docs.BillAddress.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Name = "Barber Inc.",
                    Description = "NC"
                };
                docs.BillAddress.Email = "preview@sample.example";
                docs.BillAddress.Fax = "202-555-0142";
                docs.BillAddress.Id = 1;
                // The address carries its own sales tax, location and tax code references, each
                // with Id 1.
                docs.BillAddress.ItemSalesTaxRef = new EntityRef()
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                docs.BillAddress.LocationRef = new EntityRef()
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                docs.BillAddress.Name = "NC";
                docs.BillAddress.Phone = "202-555-0142";
                docs.BillAddress.SalesTaxCodeRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                // The bill address ends with a website value. The ship address below uses a
                // different one.
                docs.BillAddress.Website = "www.mycompany.example";
                //Ship Address
                docs.ShipAddress.Addr1 = "Barber Inc.";
                // The ship address repeats the bill street, city, state and zip. It differs in its
                // phone, fax, website and customer reference name.
                docs.ShipAddress.Addr2 = "101 Willow Greene Drive";
                docs.ShipAddress.City = "Linden";
                docs.ShipAddress.State = "AL";
                docs.ShipAddress.Zip = "36748";
                docs.ShipAddress.Addr3 = "C45"; // Mail Station
                docs.ShipAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.ShipAddress.AltContact = "J.D Jhones";
                docs.ShipAddress.AltPhone = "444 444 4444";
                docs.ShipAddress.Contact = "J.P Fines";
                docs.ShipAddress.Country = "US";
                docs.ShipAddress.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                docs.ShipAddress.Email = "preview@sample.example";
                // Unlike the bill address, the ship fax and phone below use the all-ones
                // placeholder number.
                docs.ShipAddress.Fax = "111 111 1111";
                docs.ShipAddress.Id = 1;
                docs.ShipAddress.ItemSalesTaxRef = new EntityRef()
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                docs.ShipAddress.LocationRef = new EntityRef()
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                docs.ShipAddress.Name = "NC";
                docs.ShipAddress.Phone = "111 111 1111";
                docs.ShipAddress.SalesTaxCodeRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Tax",
                    Name = "Tax Code"
                };
                // This is the last ship address field. The remaining assignments in this branch
                // are document-level references.
                docs.ShipAddress.Website = "www.customer.example";


                // ClassRef, ContactRef, CurrencyRef and CustomerRef all use Id 1. Lookups keyed
                // only by Id would not tell these sample references apart.
                docs.ClassRef = new EntityRef()
                {
                    Id = 1,
                    Name = "Retail",
                    Description = "EA"
                };
                docs.ContactRef = new EntityRef()
                {
                    Id = 1,
                    Description = "My first Contact",
                    Name = "James Jones"
                };
                docs.CurrencyRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Currency",
                    Name = "USD"
                };
                // CustomerPO is a plain string set directly on the document, not an EntityRef.
                docs.CustomerPO = "123NC";
                // This document-level customer has the same name as the bill address Addr1, so
                // both places show the same customer.
                docs.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Description = "My customer",
                    Name = "Barber Inc."
                };


            }
            else if (doc is PurchaseOrder)
            {
                // The PurchaseOrder branch sets no sales rep and no amounts. It creates fresh
                // Address objects for both addresses, so it does not depend on what the
                // constructor set up.
                PurchaseOrder docs = (PurchaseOrder)doc;

                // The same RecordInfo pattern as the other branches: this new object is later
                // given the session user as creator.
                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.TermRef = new EntityRef()
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };
                // The purchase order also gets a promise date one day ahead and the same FOB and
                // location values as the sales order.
                docs.PromiseDate = DateTime.Now.AddDays(1);
                docs.FOB = "WH";
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                // This again must follow the RecordInfo assignment, because it writes into that
                // object.
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "Sample memo";

                // Assigning a new Address discards any address the constructor created. Only the
                // basic contact and street fields are filled, so tax, customer and location
                // references on the address keep their Address defaults.
                docs.BillAddress = new Address();
                docs.BillAddress.Addr1 = "Willow Supplies LLC";
                docs.BillAddress.Addr2 = "101 Willow Greene Drive";
                docs.BillAddress.City = "Linden";
                docs.BillAddress.State = "AL";
                docs.BillAddress.Zip = "36748";
                docs.BillAddress.Addr3 = "C45"; // Mail Station
                docs.BillAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.BillAddress.AltContact = "J.D Jhones";
                docs.BillAddress.AltPhone = "444 444 4444";
                docs.BillAddress.Contact = "J.P Fines";
                docs.BillAddress.Country = "US";
                docs.BillAddress.Email = "preview@sample.example";
                docs.BillAddress.Fax = "111 111 1111";
                // The purchase order bill address ends with phone and fax. No website or tax
                // references are set on it.
                docs.BillAddress.Phone = "111 111 1111";
                //Ship Address
                docs.ShipAddress = new Address();
                // The ship address is a second new Address with its own first two lines. City,
                // state and zip match the bill address.
                docs.ShipAddress.Addr1 = "Fargo Products Inc.";
                docs.ShipAddress.Addr2 = "1 Main St";
                docs.ShipAddress.City = "Linden";
                docs.ShipAddress.State = "AL";
                docs.ShipAddress.Zip = "36748";
                // Despite the trailing remark, Addr3 here holds a person's name, not the C45 value
                // used in the other branches.
                docs.ShipAddress.Addr3 = "Paul Smith"; // Mail Station
                docs.ShipAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.ShipAddress.AltContact = "J.D Jones";
                docs.ShipAddress.AltPhone = "444 444 4444";
                docs.ShipAddress.Contact = "J.P Fines";
                docs.ShipAddress.Country = "US";
                docs.ShipAddress.Email = "preview@sample.example";
                docs.ShipAddress.Fax = "111 111 1111";
                // This is the last assignment of the purchase order branch. Custom fields are
                // handled after the chain.
                docs.ShipAddress.Phone = "111 111 1111";



            }
            else if (doc is VendorReturn)
            {
                // The VendorReturn branch sets no promise date, FOB, sales rep or ship address.
                // Only a new bill address is created.
                VendorReturn docs = (VendorReturn)doc;

                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                // The term, location and revision values match the purchase order branch.
                docs.TermRef = new EntityRef()
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                // The memo text here is shared by most of the later branches.
                docs.Memo = "This is a memo";

                // A new Address is created before its fields are written, so this branch does not
                // need the constructor to supply one.
                docs.BillAddress = new Address();
                docs.BillAddress.Addr1 = "Peter Pan LLC";
                docs.BillAddress.Addr2 = "101 Willow Greene Drive";
                docs.BillAddress.City = "Linden";
                docs.BillAddress.State = "AL";
                docs.BillAddress.Zip = "36748";
                docs.BillAddress.Addr3 = "C45"; // Mail Station
                docs.BillAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.BillAddress.AltContact = "J.D Jhones";
                docs.BillAddress.AltPhone = "444 444 4444";
                docs.BillAddress.Contact = "J.P Fines";
                docs.BillAddress.Country = "US";
                docs.BillAddress.Email = "preview@sample.example";
                docs.BillAddress.Fax = "111 111 1111";
                // This is the last assignment of the vendor return branch.
                docs.BillAddress.Phone = "111 111 1111";


            }
            else if (doc is Receiver)
            {
                // The Receiver branch has the same shape as the vendor return branch: header,
                // term, location, memo and a freshly created bill address.
                Receiver docs = (Receiver)doc;

                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                // The term name differs slightly from the other branches. All other header values
                // match.
                docs.TermRef = new EntityRef()
                {
                    Name = "Net 30s",
                    Id = 1,
                    Description = "this is a term"
                };
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";

                // As in the vendor return branch, only the bill address is built here, and it is a
                // new object.
                docs.BillAddress = new Address();
                docs.BillAddress.Addr1 = "Jimmy Hendrix Experience Inc";
                docs.BillAddress.Addr2 = "101 Willow Greene Drive";
                docs.BillAddress.City = "Linden";
                docs.BillAddress.State = "AL";
                docs.BillAddress.Zip = "36748";
                docs.BillAddress.Addr3 = "C45"; // Mail Station
                docs.BillAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.BillAddress.AltContact = "J.D Jhones";
                docs.BillAddress.AltPhone = "444 444 4444";
                docs.BillAddress.Contact = "J.P Fines";
                docs.BillAddress.Country = "US";
                docs.BillAddress.Email = "preview@sample.example";
                docs.BillAddress.Fax = "111 111 1111";
                // This is the last assignment of the receiver branch.
                docs.BillAddress.Phone = "111 111 1111";
            }
            else if (doc is CustomerReturn)
            {
                // The CustomerReturn branch follows the sales order shape, but it fills
                // RefundAmount instead of PaidAmount and sets a ContactRef instead of class,
                // currency and customer references.
                CustomerReturn docs = (CustomerReturn)doc;

                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };


                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.TermRef = new EntityRef()
                {
                    Name = "Example of terms",
                    Id = 1,
                    Description = "this is a term"
                };
                docs.SalesRepRef = new EntityRef()
                {
                    Name = "Cam Wake",
                    Id = 1,
                    Description = "this is a sale rep"
                };
                docs.FOB = "WH";
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";
                // All four amounts are 1.00, so there is no intended arithmetic relation between
                // them here.
                docs.ShipAmount = 1.00M;
                docs.SubTotalAmount = 1.00M;
                docs.DiscountAmount = 1.00M;
                // RefundAmount takes the place that PaidAmount has in the sales order and ship
                // document branches.
                docs.RefundAmount = 1.00M;


                // Like the sales order branch, this writes into addresses that already exist, so
                // the constructor must have created non-null BillAddress and ShipAddress objects.
                docs.BillAddress.Addr1 = "Long Trian Inc.";
                docs.BillAddress.Addr2 = "101 Willow Greene Drive";
                docs.BillAddress.City = "Linden";
                docs.BillAddress.State = "AL";
                docs.BillAddress.Zip = "36748";
                docs.BillAddress.Addr3 = "C45"; // Mail Station
                docs.BillAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.BillAddress.AltContact = "J.D Jhones";
                docs.BillAddress.AltPhone = "444 444 4444";
                docs.BillAddress.Contact = "J.P Fines";
                docs.BillAddress.Country = "US";
                // The address-level customer reference uses a short name rather than the company
                // name written in Addr1.
                docs.BillAddress.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                docs.BillAddress.Email = "preview@sample.example";
                docs.BillAddress.Fax = "111 111 1111";
                docs.BillAddress.Id = 1;
                docs.BillAddress.ItemSalesTaxRef = new EntityRef()
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                docs.BillAddress.LocationRef = new EntityRef()
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                docs.BillAddress.Name = "NC";
                docs.BillAddress.Phone = "111 111 1111";
                docs.BillAddress.SalesTaxCodeRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                docs.BillAddress.Website = "www.customer.example";
                //Ship Address
                docs.ShipAddress.Addr1 = "24 Carrots LLC";
                // The ship address has a different first line from the bill address. The remaining
                // fields match it.
                docs.ShipAddress.Addr2 = "101 Willow Greene Drive";
                docs.ShipAddress.City = "Linden";
                docs.ShipAddress.State = "AL";
                docs.ShipAddress.Zip = "36748";
                docs.ShipAddress.Addr3 = "C45"; // Mail Station
                docs.ShipAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.ShipAddress.AltContact = "J.D Jhones";
                docs.ShipAddress.AltPhone = "444 444 4444";
                docs.ShipAddress.Contact = "J.P Fines";
                docs.ShipAddress.Country = "US";
                docs.ShipAddress.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                docs.ShipAddress.Email = "preview@sample.example";
                docs.ShipAddress.Fax = "111 111 1111";
                docs.ShipAddress.Id = 1;
                docs.ShipAddress.ItemSalesTaxRef = new EntityRef()
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                docs.ShipAddress.LocationRef = new EntityRef()
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                docs.ShipAddress.Name = "NC";
                docs.ShipAddress.Phone = "111 111 1111";
                docs.ShipAddress.SalesTaxCodeRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                // This is the last ship address field. The contact reference below finishes the
                // branch.
                docs.ShipAddress.Website = "www.customer.example";


                // ContactRef is the only document-level reference set after the addresses in this
                // branch.
                docs.ContactRef = new EntityRef()
                {
                    Name = "Bruno Mars",
                    Id = 1,
                    Description = "this is a Contact"
                };



            }
            else if (doc is Quote)
            {
                // The Quote branch mirrors the sales order branch without PaidAmount or
                // CustomerPO. It ends with a ContactRef.
                Quote docs = (Quote)doc;

                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.TermRef = new EntityRef()
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };
                // The promise date is again one day ahead of the current time.
                docs.PromiseDate = DateTime.Now.AddDays(1);
                docs.SalesRepRef = new EntityRef()
                {
                    Name = "Dana Cole",
                    Id = 1,
                    Description = "this is a sale rep"
                };
                docs.FOB = "WH";
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";
                // Ship, subtotal and discount are each 1.00. No paid or refund amount is set on a
                // quote.
                docs.ShipAmount = 1.00M;
                docs.SubTotalAmount = 1.00M;
                docs.DiscountAmount = 1.00M;


                // This writes into existing address objects, so the Quote constructor must provide
                // non-null BillAddress and ShipAddress.
                docs.BillAddress.Addr1 = "IBM Corp";
                docs.BillAddress.Addr2 = "101 Willow Greene Drive";
                docs.BillAddress.City = "Linden";
                docs.BillAddress.State = "AL";
                docs.BillAddress.Zip = "36748";
                docs.BillAddress.Addr3 = "C45"; // Mail Station
                docs.BillAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.BillAddress.AltContact = "J.D Jhones";
                docs.BillAddress.AltPhone = "444 444 4444";
                docs.BillAddress.Contact = "J.P Fines";
                docs.BillAddress.Country = "US";
                docs.BillAddress.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                docs.BillAddress.Email = "preview@sample.example";
                docs.BillAddress.Fax = "111 111 1111";
                docs.BillAddress.Id = 1;
                docs.BillAddress.ItemSalesTaxRef = new EntityRef()
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                docs.BillAddress.LocationRef = new EntityRef()
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                docs.BillAddress.Name = "NC";
                docs.BillAddress.Phone = "111 111 1111";
                docs.BillAddress.SalesTaxCodeRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                docs.BillAddress.Website = "www.customer.example";
                //Ship Address
                docs.ShipAddress.Addr1 = "IBM Corp";
                docs.ShipAddress.Addr2 = "101 Willow Greene Drive";
                docs.ShipAddress.City = "Linden";
                docs.ShipAddress.State = "AL";
                docs.ShipAddress.Zip = "36748";
                docs.ShipAddress.Addr3 = "C45"; // Mail Station
                docs.ShipAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.ShipAddress.AltContact = "J.D Jhones";
                docs.ShipAddress.AltPhone = "444 444 4444";
                docs.ShipAddress.Contact = "J.P Fines";
                docs.ShipAddress.Country = "US";
                docs.ShipAddress.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                docs.ShipAddress.Email = "preview@sample.example";
                docs.ShipAddress.Fax = "111 111 1111";
                docs.ShipAddress.Id = 1;
                docs.ShipAddress.ItemSalesTaxRef = new EntityRef()
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                docs.ShipAddress.LocationRef = new EntityRef()
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                docs.ShipAddress.Name = "NC";
                docs.ShipAddress.Phone = "111 111 1111";
                docs.ShipAddress.SalesTaxCodeRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                docs.ShipAddress.Website = "www.customer.example";


                // The contact reference closes the quote branch.
                docs.ContactRef = new EntityRef()
                {
                    Name = "Your favorite contact",
                    Id = 1,
                    Description = "this is a Contact"
                };



            }
            else if (doc is QuoteRFQ)
            {
                // The QuoteRFQ branch builds a new bill address and adds the fields specific to
                // this type: currency, exchange rate, ship method, status, totals, transaction
                // type and vendor.
                QuoteRFQ docs = (QuoteRFQ)doc;

                // Here the initializer uses the same placeholder for creator and modifier. The
                // creator is still replaced by the session user below.
                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "John Doe",
                    ModifiedDate = DateTime.Now
                };

                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.TermRef = new EntityRef()
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };
                docs.PromiseDate = DateTime.Now.AddDays(1);
                docs.FOB = "WH";
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";

                // A fresh Address is created, so this branch does not rely on the constructor for
                // the bill address.
                docs.BillAddress = new Address();
                docs.BillAddress.Addr1 = "Forgetmenot Inc.";
                docs.BillAddress.Addr2 = "101 Willow Greene Drive";
                docs.BillAddress.City = "Linden";
                docs.BillAddress.State = "AL";
                docs.BillAddress.Zip = "36748";
                docs.BillAddress.Addr3 = "C45"; // Mail Station
                docs.BillAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.BillAddress.AltContact = "J.D Jhones";
                docs.BillAddress.AltPhone = "444 444 4444";
                docs.BillAddress.Contact = "J.P Fines";
                docs.BillAddress.Country = "US";
                docs.BillAddress.Email = "preview@sample.example";
                docs.BillAddress.Fax = "111 111 1111";
                docs.BillAddress.Phone = "111 111 1111";


                // CurrencyRef here uses a generic name, unlike the sales order branch.
                docs.CurrencyRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Currency",
                    Name = "Currency"
                };
                // An exchange rate of 10 together with a TotalAmount of 10 are independent sample
                // numbers. Neither is derived from the other here.
                docs.ExchangeRate = 10;
                docs.ShipMethodRef = new EntityRef
                {
                    Id = 1,
                    Description = "USPS",
                    Name = "USPS"
                };
                // StatusRef and StatusType are set to the same state, so the displayed status name
                // agrees with the enum value.
                docs.StatusRef = new EntityRef()
                {
                    Id = 1,
                    Name = "Processing",
                    Description = "Processing"
                };
                docs.StatusType = StatusTypeEnum.Processing;
                docs.TotalAmount = 10;
                // TranType is read after the chain as the key for loading custom fields, so this
                // RFQ value selects which custom-field schema the sample gets.
                docs.TranType = RecordTypeEnum.RFQ;
                // The vendor reference uses the same Id 1 as every other sample reference in this
                // branch.
                docs.VendorRef = new EntityRef()
                {
                    Id = 1,
                    Description = "NC",
                    Name = "NC"
                };
            }
            else if (doc is ShipDoc)
            {
                // The ShipDoc branch follows the sales order layout with all four amounts at 1.00.
                // It adds a payment method and a contact reference.
                ShipDoc docs = (ShipDoc)doc;

                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.TermRef = new EntityRef()
                {
                    Name = "DOC",
                    Id = 1,
                    Description = "this is a term"
                };
                docs.SalesRepRef = new EntityRef()
                {
                    Name = "Donald Trump",
                    Id = 1,
                    Description = "this is a sale rep"
                };
                // The FOB value here differs from the warehouse code used by the order branches.
                docs.FOB = "FOB";
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";
                docs.ShipAmount = 1.00M;
                docs.SubTotalAmount = 1.00M;
                docs.DiscountAmount = 1.00M;
                docs.PaidAmount = 1.00M;


                // This writes into existing addresses, so the ShipDoc constructor must have
                // created both BillAddress and ShipAddress.
                docs.BillAddress.Addr1 = "Troy Hourses Inc.";
                docs.BillAddress.Addr2 = "101 Willow Greene Drive";
                docs.BillAddress.City = "Linden";
                docs.BillAddress.State = "AL";
                docs.BillAddress.Zip = "36748";
                docs.BillAddress.Addr3 = "C45"; // Mail Station
                docs.BillAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.BillAddress.AltContact = "J.D Jhones";
                docs.BillAddress.AltPhone = "444 444 4444";
                docs.BillAddress.Contact = "J.P Fines";
                docs.BillAddress.Country = "US";
                docs.BillAddress.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                docs.BillAddress.Email = "preview@sample.example";
                docs.BillAddress.Fax = "111 111 1111";
                docs.BillAddress.Id = 1;
                docs.BillAddress.ItemSalesTaxRef = new EntityRef()
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                docs.BillAddress.LocationRef = new EntityRef()
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                docs.BillAddress.Name = "NC";
                docs.BillAddress.Phone = "111 111 1111";
                docs.BillAddress.SalesTaxCodeRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                docs.BillAddress.Website = "www.customer.example";
                //Ship Address
                docs.ShipAddress.Addr1 = "Troy Hourses Inc.";
                docs.ShipAddress.Addr2 = "101 Willow Greene Drive";
                docs.ShipAddress.City = "Linden";
                docs.ShipAddress.State = "AL";
                docs.ShipAddress.Zip = "36748";
                docs.ShipAddress.Addr3 = "C45"; // Mail Station
                docs.ShipAddress.Addr4 = "6th floor";  // Enter Additional Address
                docs.ShipAddress.AltContact = "J.D Jhones";
                docs.ShipAddress.AltPhone = "444 444 4444";
                docs.ShipAddress.Contact = "J.P Fines";
                docs.ShipAddress.Country = "US";
                docs.ShipAddress.CustomerRef = new EntityRef()
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                docs.ShipAddress.Email = "preview@sample.example";
                docs.ShipAddress.Fax = "111 111 1111";
                docs.ShipAddress.Id = 1;
                docs.ShipAddress.ItemSalesTaxRef = new EntityRef()
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                docs.ShipAddress.LocationRef = new EntityRef()
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                docs.ShipAddress.Name = "NC";
                docs.ShipAddress.Phone = "111 111 1111";
                docs.ShipAddress.SalesTaxCodeRef = new EntityRef()
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                docs.ShipAddress.Website = "www.customer.example";

                // The payment method reference uses Id 0 and sets no Description, so Description
                // keeps its EntityRef default.
                docs.PaymentMethodRef = new EntityRef()
                {
                    Id = 0,
                    Name = "Credit Card"
                };
                // The contact reference is the last assignment of the ship document branch.
                docs.ContactRef = new EntityRef()
                {
                    Name = "Mary Quitecontrary",
                    Id = 1,
                    Description = "this is a Contact"
                };
            }
            else if (doc is WorkOrder)
            {
                // The WorkOrder branch sets item, quantity, cost, unit and status fields on top of
                // the header. Several members are assigned twice, and in each case the later
                // assignment is the one that stays.
                WorkOrder docs = (WorkOrder)doc;

                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                // This LocationRef is replaced further down by one with Id 1 and a state-code
                // name, so only the later value reaches the returned object.
                docs.LocationRef = new EntityRef()
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";
                docs.ClassRef = new EntityRef { Id = 1, Name = "EA", Description = "EA" };
                // ClosedDate is one day ahead and PromiseDate two days ahead, both measured from
                // separate DateTime.Now reads.
                docs.ClosedDate = DateTime.Now.AddDays(1);
                docs.COGSAccountRef = new EntityRef { Id = 1, Name = "Account", Description = "Account" };
                docs.CurrentStepRef = new EntityRef { Id = 1, Name = "Step 1", Description = "Step 1" };
                docs.DefaultBinId = 1;
                docs.Description = "This is a work order";
                docs.ExpenseAccountRef = new EntityRef { Id = 1, Name = "Expense account", Description = "Expense account" };
                docs.Id = 1;
                docs.ImageFile = "Img";
                docs.Instructions = "Instructions to complete this WO";
                // IntegrationRef uses string fields, unlike the integer Ids of EntityRef.
                docs.IntegrationRef = new DocExternalRef { Id = "1", EditSequence = "Sequence", JEId = "JE", RefNo = "1" };
                // All three flags are set to true, so the sample is closed, new and read-only at
                // the same time.
                docs.IsClosed = true;
                docs.IsNew = true;
                docs.IsReadOnly = true;
                docs.ItemRef = new EntityRef { Id = 1, Name = "T-shirt", Description = "T-shirt" };
                // A serialized item type goes together with TrackLotOrSerial set to true below.
                docs.ItemType = ItemTypeEnum.Serialized;
                docs.LineNo = 1;
                // This second LocationRef assignment replaces the one from the top of the branch.
                docs.LocationRef = new EntityRef { Id = 1, Name = "FL", Description = "FL" };
                docs.PostingDate = DateTime.Now;
                docs.PromiseDate = DateTime.Now.AddDays(2);
                docs.ProxyRef = new EntityRef { Id = 1, Name = "Proxy", Description = "Proxy" };
                // Quantity 24 and QuantityOrdered 10 are independent sample values. The code does
                // not relate either one to the other.
                docs.Quantity = 24;
                docs.QuantityOrdered = 10;
                // Revision and CreatedBy are written again here with the same values they already
                // hold, so the result does not change.
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Revision = 1;
                docs.StatusRef = new EntityRef { Id = 1, Name = "Ready", Description = "Processing" };
                docs.StatusType = StatusTypeEnum.Processing;
                docs.StdCost = 2;
                docs.TrackLotOrSerial = true;
                // WorkOrder is the TranType that the custom-field step after the chain reads for
                // this type.
                docs.TranType = RecordTypeEnum.WorkOrder;
                // A conversion rate of 5 with a standard cost of 2 and a value amount of 25 are
                // fixed numbers. None of them is computed from the others.
                docs.UomConversionRate = 5;
                docs.UomRef = new EntityRef { Id = 1, Name = "EA", Description = "EA" };
                docs.ValueAmount = 25;
                docs.Volume = 10;
                docs.Weight = 30;
                docs.WOStatus = StatusTypeEnum.Processing;
            }
            else if (doc is Adjustment)
            {
                // The Adjustment branch sets the header, status, account and count number, and
                // writes a short address. TranType and IntegrationRef are each assigned twice.
                Adjustment docs = (Adjustment)doc;
                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };
                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.Revision = 1;
                docs.StatusRef = new EntityRef { Id = 1, Name = "Processing", Description = "Processing" };
                // The session user again replaces the creator given in the initializer.
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";
                docs.ClassRef = new EntityRef { Id = 1, Name = "EA", Description = "EA" };
                docs.ClosedDate = DateTime.Now.AddDays(1);
                docs.IntegrationRef = new DocExternalRef { Id = "1", EditSequence = "Sequence", JEId = "JE", RefNo = "1" };
                docs.IsNew = true;
                docs.LocationRef = new EntityRef() { Id = 1, Name = "FL", Description = "FL" };
                docs.StatusType = StatusTypeEnum.Processing;
                // This WorkOrder value is replaced a few lines down by Adjustment, which is the
                // value the custom-field step reads.
                docs.TranType = RecordTypeEnum.WorkOrder;
                docs.AccountRef = new EntityRef { Id = 1, Name = "Account", Description = "Account" };
                docs.CountDocNo = 1; 
                // The second IntegrationRef assignment replaces the first with an equal new
                // object.
                docs.IntegrationRef = new DocExternalRef { Id = "1", EditSequence = "Sequence", JEId = "JE", RefNo = "1" };
                docs.IsReadOnly = true;
                docs.PostingDate = DateTime.Now.AddDays(1);
                // This final TranType assignment decides the custom-field schema for an
                // Adjustment.
                docs.TranType = RecordTypeEnum.Adjustment;
                // Address is written without being created first, so the Adjustment constructor
                // must supply a non-null Address. Only six of its fields are filled.
                docs.Address.Addr1 = "Main St LLC";
                docs.Address.Addr2 = "101 Willow Greene Drive";
                docs.Address.City = "Linden";
                docs.Address.State = "AL";
                docs.Address.Zip = "36748";
                docs.Address.Addr3 = "Att: Harold";
            }
            else if (doc is ValueAdjustment)
            {
                // The ValueAdjustment branch matches the adjustment header without location or
                // address. It adds a linked document and a vendor.
                ValueAdjustment docs = (ValueAdjustment)doc;
                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };
                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.Revision = 1;
                docs.StatusRef = new EntityRef { Id = 1, Name = "Processing", Description = "Processing" };
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";
                docs.ClassRef = new EntityRef { Id = 1, Name = "EA", Description = "EA" };
                docs.ClosedDate = DateTime.Now.AddDays(1);
                docs.IntegrationRef = new DocExternalRef { Id = "1", EditSequence = "Sequence", JEId = "JE", RefNo = "1" };
                docs.IsNew = true;
                docs.StatusType = StatusTypeEnum.Processing;
                docs.AccountRef = new EntityRef { Id = 1, Name = "Account", Description = "Account" };
                // IntegrationRef is assigned a second time with the same values.
                docs.IntegrationRef = new DocExternalRef { Id = "1", EditSequence = "Sequence", JEId = "JE", RefNo = "1" };
                docs.IsReadOnly = true;
                docs.PostingDate = DateTime.Now.AddDays(1);
                // ValueAdjustment is the only TranType set in this branch, so it selects the
                // custom-field schema.
                docs.TranType = RecordTypeEnum.ValueAdjustment;

                // The linked document is described by its number 1 and the Adjustment transaction
                // type, not by an object reference.
                docs.LinkedDocRef = new LinkedDocInfo { DocNo = 1, TranType = RecordTypeEnum.Adjustment };
                docs.VendorRef = new EntityRef { Id = 1, Description = "NC", Name = "NC" };
                docs.VendorRefNo = "1234321";
            }
            else if (doc is Transfer)
            {
                // The Transfer branch sets the header, from and to locations, shipping details and
                // two newly created physical addresses.
                Transfer docs = (Transfer)doc;
                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };
                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                docs.Revision = 1;
                docs.StatusRef = new EntityRef { Id = 1, Name = "Processing", Description = "Processing" };
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";
                docs.ClosedDate = DateTime.Now.AddDays(1);
                docs.IsNew = true;
                docs.StatusType = StatusTypeEnum.Processing;
                // This WorkOrder value is replaced at the end of the branch by Adjustment, which
                // becomes the key for the custom-field step.
                docs.TranType = RecordTypeEnum.WorkOrder;
                docs.IsReadOnly = true;
                docs.PostingDate = DateTime.Now.AddDays(1);

                // The two location references share Id 1 and differ only in name and description.
                docs.FromLocationRef = new EntityRef { Id = 1, Name = "FL", Description = "FL" };
                docs.ToLocationRef = new EntityRef { Id = 1, Name = "AL", Description = "AL" };

                docs.ShipMethodRef = new EntityRef { Id = 1, Description = "USPS", Name = "USPS" };
                docs.IsReceived = true;
                // TotalPackages is 20, and TotalWeight takes the local value declared at the top,
                // also 20.
                docs.TotalPackages = 20;
                docs.TotalWeight = totalWeight;
                docs.TrackingNo = "NC2017";
                // Both addresses are created here as new PhysicalAddress objects, so the
                // constructor does not need to supply them.
                docs.FromAddress = new PhysicalAddress();
                docs.FromAddress.Addr1 = "Warehouse 1";
                docs.FromAddress.Addr2 = "101 Willow Greene Drive";
                docs.FromAddress.City = "Linden";
                docs.FromAddress.State = "AL";
                docs.FromAddress.Zip = "36748";
                docs.FromAddress.Addr3 = "C45"; // Mail Station
                docs.FromAddress.Addr4 = "6th floor";  // Enter Additional Address

                // The to-address differs from the from-address only in its first line.
                docs.ToAddress = new PhysicalAddress();
                docs.ToAddress.Addr1 = "Warehouse 2";
                docs.ToAddress.Addr2 = "101 Willow Greene Drive";
                docs.ToAddress.City = "Linden";
                docs.ToAddress.State = "AL";
                docs.ToAddress.Zip = "36748";
                docs.ToAddress.Addr3 = "C45"; // Mail Station
                docs.ToAddress.Addr4 = "6th floor";  // Enter Additional Address
                // This last TranType assignment means a Transfer is given the Adjustment
                // custom-field schema.
                docs.TranType = RecordTypeEnum.Adjustment;
            }
            else if (doc is Disassembly)
            {
                // The Disassembly branch repeats the work order field set with different location,
                // instruction, status and unit texts.
                Disassembly docs = (Disassembly)doc;


                docs.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                docs.DocNo = 123;
                docs.Date = DateTime.Now;
                // This LocationRef is replaced by the one assigned later in the branch.
                docs.LocationRef = new EntityRef()
                {
                    Name = "The Location",
                    Id = 1,
                    Description = "this is a location"
                };
                docs.Revision = 1;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Memo = "This is a memo";
                docs.ClassRef = new EntityRef { Id = 1, Name = "EA", Description = "EA" };
                docs.ClosedDate = DateTime.Now.AddDays(1);
                docs.COGSAccountRef = new EntityRef { Id = 1, Name = "Account", Description = "Account" };
                docs.CurrentStepRef = new EntityRef { Id = 1, Name = "Step 1", Description = "Step 1" };
                docs.DefaultBinId = 1;
                docs.Description = "This is a work order";
                docs.ExpenseAccountRef = new EntityRef { Id = 1, Name = "Expense account", Description = "Expense account" };
                docs.Id = 1;
                docs.ImageFile = "Img";
                docs.Instructions = "Instructions to Disassembly";
                docs.IntegrationRef = new DocExternalRef { Id = "1", EditSequence = "Sequence", JEId = "JE", RefNo = "1" };
                docs.IsClosed = true;
                docs.IsNew = true;
                docs.IsReadOnly = true;
                docs.ItemRef = new EntityRef { Id = 1, Name = "T-shirt", Description = "T-shirt" };
                docs.ItemType = ItemTypeEnum.Serialized;
                docs.LineNo = 1;
                docs.LocationRef = new EntityRef { Id = 1, Name = "FL", Description = "FL" };
                docs.PostingDate = DateTime.Now;
                docs.PromiseDate = DateTime.Now.AddDays(2);
                docs.ProxyRef = new EntityRef { Id = 1, Name = "Proxy", Description = "Proxy" };
                docs.Quantity = 24;
                docs.QuantityOrdered = 10;
                docs.RecordInfo.CreatedBy = AppSession.UserName;
                docs.Revision = 1;
                docs.StatusRef = new EntityRef { Id = 1, Name = "Processing", Description = "Processing" };
                docs.StatusType = StatusTypeEnum.Processing;
                docs.StdCost = 2;
                docs.TrackLotOrSerial = true;
                // WorkOrder is the only TranType set here, so the custom-field step uses the work
                // order schema for this type.
                docs.TranType = RecordTypeEnum.WorkOrder;
                docs.UomConversionRate = 5;
                docs.UomRef = new EntityRef { Id = 1, Name = "UOM", Description = "UOM" };
                docs.ValueAmount = 25;
                docs.Volume = 10;
                docs.Weight = 30;
                docs.WOStatus = StatusTypeEnum.Processing;
            }
            else if (doc is FulfillmentSalesOrder)
            {
                // The FulfillmentSalesOrder branch sets no RecordInfo, uses OrderDate rather than
                // Date, and builds only a ship address.
                var fulfilApp = (FulfillmentSalesOrder)doc;
                fulfilApp.CustomerRef = new EntityRef() { Id = 0, Name = "IBM Corp." };
                fulfilApp.DocNo = 1;
                fulfilApp.TranType = RecordTypeEnum.SalesOrder;
                fulfilApp.Id = 1;
                // Formatting the current time as a short date and parsing it back with the same
                // culture drops the time of day. For example, 3:45 PM becomes midnight of the same
                // day. Both steps use the current culture, so the round trip agrees.
                fulfilApp.OrderDate = Convert.ToDateTime(DateTime.Now.ToShortDateString(), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                // The same round trip gives midnight of the following day.
                fulfilApp.PromiseDate = Convert.ToDateTime(DateTime.Now.AddDays(1).ToShortDateString(), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                // A new Address is created first, so this branch does not depend on the
                // constructor for it.
                fulfilApp.ShipAddress = new Address();
                fulfilApp.ShipAddress.Addr1 = "IBM Corp";
                fulfilApp.ShipAddress.Addr2 = "101 Willow Greene Drive";
                fulfilApp.ShipAddress.City = "Linden";
                fulfilApp.ShipAddress.State = "AL";
                fulfilApp.ShipAddress.Zip = "36748";
                fulfilApp.ShipAddress.Addr3 = "C45"; // Mail Station
                fulfilApp.ShipAddress.Addr4 = "6th floor";  // Enter Additional Address
                fulfilApp.ShipAddress.AltContact = "J.D. Jones";
                fulfilApp.ShipAddress.AltPhone = "444 444 4444";
                fulfilApp.ShipAddress.Contact = "J.P Fines";
                fulfilApp.ShipAddress.Country = "US";
            }

            // Both properties must exist on the type, whether or not a branch above matched it.
            // GetProperty looks up public members only.
            if (objType.GetProperty("CustomFields") != null && objType.GetProperty("CustomFieldTable") != null)
            {
                // tableName holds the document's TranType value, not a table name string. For
                // branches that assign TranType more than once, the last assignment decides which
                // service is returned.
                var tableName = doc.TranType;
                // The helper returned for that transaction type supplies the TableName used to
                // load the schema.
                var helper = DataServiceHelper.GetService(tableName, AppSession);
                // A new service is built from the same session on every call. No service is cached
                // between calls.
                CustomFieldDataService service = new CustomFieldDataService(this.AppSession);
                // The schema is loaded for the helper's table with the flag set to false. The
                // result feeds both calls that follow.
                var sql = service.LoadCustomFieldSchema(false, helper.TableName);
                // CustomFields is replaced with a collection built from the document's
                // CustomFieldTable and the loaded schema.
                doc.CustomFields = service.SetupCustomFields(doc.CustomFieldTable, sql);
                // This must run after the previous line so that the defaults are written into the
                // newly built collection rather than the one it replaced.
                FillCustomFieldsWithDefaultValues(sql, doc.CustomFields);
            }

            // The object is returned through its dynamic reference. Callers receive it as object
            // and must cast it to the type they passed in.
            return doc;
        }
    }
}
