/*
 * Plain record holding a shipping carrier's numeric ID and name.
 */
namespace FenneNix
{
   public class ShippingCarrier
    {

        public int ID { get; set; }

        public string Name { get; set; }
    }
}
