/*
 * Holds a sales order: customer, items, shipping address, order date and number, notes, and four
 * Method values for shipping, gift, discount and payment, each with a name, amount, memo and
 * reference.
 */
using System;
using System.Collections.Generic;

namespace FenneNix.EcommerceIntegration
{
    public class Order
    {
        public Customer Customer { get; set; }
        public IEnumerable<Item> Items { get; set; }
        public Address ShippingAddress { get; set; }
        public Method ShippingMethod { get; set; }
        public string Memo { get; set; }
        public Method GiftMethod { get; set; }
        public string InternalNotes { get; set; }
        public Method DiscountMethod { get; set; }
        public Method PaymentMethod { get; set; }
        public DateTime OrderDate { get; set; }
        public String Number { get; set; }


        public string SalesRepName { get; set; }
        public string SalesforceId { get; set; }
        public string ShopifyName { get; set; }
        public bool Unpaid { get; set; }


        /// <summary>
        /// Not initialized; stays null until set.
        /// </summary>
        public List<ShippingLines> ShippingLines { get; set; }


    }
}
