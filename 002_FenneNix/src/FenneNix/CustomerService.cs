/*
 * Loads, deletes and saves customers, setting each one's AppSession to the service's session, and
 * prepares imported rows before they are saved. The base class gets the Customer table with
 * NCCustomerID as its key. A hidden default filter of IsLead equal to 0 keeps leads out, because
 * leads share the same table.
 */
using FenneNix.Services;
using FenneNix.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class CustomerService : DataServiceAttributes<Customer>
    {
        public CustomerService(SessionInfo session) : base(session, "Customer", "NCCustomerID", RecordTypeEnum.Customer, true) {
            DefaultFilters = new List<FilterField>{
                new FilterField{
                    IsHidden = true,
                    Operator = FilterOpEnum.ncEqualTo,
                    PropertyName="IsLead",
                    FilterValueArray="0",
                }};
        }
        public override Customer Load(int id) {
            Customer data = new Customer() { AppSession = AppSession };
            data.Load(id, false);
            return data;
        }
        public override bool Delete(int id) {
            Customer data = new Customer() { AppSession = AppSession };
            data.Load(id, false);
            return data.Delete(id);
        }
        public override Customer Save(Customer data) {
            data.AppSession = AppSession;
            data.Save(ExcludeProperties);
            return data;
        }
        public override void PrepareDataBeforeSaveOnImport(Customer data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null) {
            //if no contact, then create one;
            if (data.Contacts.Count() == 0) {
                data.Contacts.Add(new Contact() { IsPrimary = true, Name = "Primary" });
            }
            AddressService svc = new AddressService(this.AppSession);
            // Looks up the stored primary ship address by the customer's Id. When one exists, with
            // a nonzero Id, it is added to ShipAddresses and its values are copied onto
            // PrimaryShipAddress.
            CustomerAddress primaryship = (CustomerAddress)svc.LoadPrimary(data.Id, RecordTypeEnum.Customer);
            if (primaryship.Id != 0) {  //ship address may has been copied from main address, make sure this
                data.ShipAddresses.Add(primaryship);
                ReflectionHelper.CopyCommonProperties(data.PrimaryShipAddress, primaryship);
            }
            ReflectionHelper.CopyCommonProperties(data.PrimaryContact, data.Contacts.FirstOrDefault());
            // A blank Name falls back to FullName.
            if (string.IsNullOrEmpty(data.Name)) {
                data.Name = data.FullName;
            }
        }
    }

}
