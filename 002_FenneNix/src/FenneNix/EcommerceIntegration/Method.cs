/*
 * A named amount with memo and reference number; Order uses it for shipping, gift, discount and
 * payment.
 */
using System;

namespace FenneNix.EcommerceIntegration
{
    public class Method
    {
        public string Name { get; set; }
        public Decimal Amount { get; set; }
        public string Memo { get; set; }
        public string RefNumber { get; set; }
    }
}
