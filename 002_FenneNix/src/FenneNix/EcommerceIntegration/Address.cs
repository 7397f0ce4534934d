/*
 * Holds a postal and contact address; street lines go in the AddressLines list. With no
 * constructor, AddressLines stays null until it is assigned.
 */
using System.Collections.Generic;

namespace FenneNix.EcommerceIntegration
{
    public class Address
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public IList<string> AddressLines { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string FaxNumber { get; set; }
        public string Website { get; set; }
    }
}
