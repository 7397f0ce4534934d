/*
 * Holds a customer: one billing address, any number of shipping addresses, names, terms, discount,
 * pricing ids and identifiers for several systems. It also has fourteen numbered free-form string
 * fields, CustomerCust1 to CustomerCust14.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FenneNix.EcommerceIntegration
{
    public class Customer
    {
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }        
        public string CompanyName { get; set; }
        public Address Billing { get; set; }
        /// <summary>
        /// An IEnumerable, so a customer can carry several ship-to addresses; it is not initialized
        /// and stays null until set.
        /// </summary>
        public IEnumerable<Address> Shipping { get; set; }
        public string ShippingMethod { get; set; }
        public DateTime LastModified { get; set; }

        public string Terms { get; set; }
        public string Discount { get; set; }
        public string SalesforceId { get; set; }
        public int NCID { get; set; }
        public int PriceNameId { get; set; }
        public bool isFFL { get; set; }

        public int MagentoGroupId { get; set; }
        public string CustomerCust1 { get; set; }
        public string CustomerCust2 { get; set; }
        public string CustomerCust3 { get; set; }
        public string CustomerCust4 { get; set; }
        public string CustomerCust5 { get; set; }
        public string CustomerCust6 { get; set; }
        public string CustomerCust7 { get; set; }
        public string CustomerCust8 { get; set; }
        public string CustomerCust9 { get; set; }
        public string CustomerCust10 { get; set; }
        public string CustomerCust11 { get; set; }
        public string CustomerCust12 { get; set; }
        public string CustomerCust13 { get; set; }
        public string CustomerCust14 { get; set; }
    }
}
