/*
 * Each read of the static property builds and returns a new array of three property-name strings.
 */
namespace FenneNix
{
    public class VendorHelper
    {
        public static string[] PurchaseDocVendorLet
        {
            get
            {
                return new string[] {
                    "TermRef",
                    "ExchangeRate",
                    "CurrencyRef"
                };
            }
        }
    }
}
