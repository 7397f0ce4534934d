
/*
 * Shows a unit-of-measure set detail in terms of another unit. The constructor stores a displayed
 * quantity and price-or-cost together with the current conversion rate. The read-only properties
 * turn these into saved amounts using that rate, then back into display amounts using this
 * detail's Conversion.
 */
using FenneNix.Resources;

using Newtonsoft.Json;



using System.ComponentModel.DataAnnotations;






namespace FenneNix

{
    public class UomAlternate : UomSetDetail

    {

        private decimal _displayQty;

        private decimal _displayPriceCost;

        private decimal _currentConverionRate;



        public UomAlternate(decimal displayQty, decimal displayPriceCost, decimal currentConverionRate)

        {

            _currentConverionRate = currentConverionRate;

            _displayPriceCost = displayPriceCost;

            _displayQty = displayQty;





        }



        /// <summary>
        /// This constructor leaves all three fields at zero, so both properties start from zero
        /// display inputs.
        /// </summary>
        public UomAlternate()

        {





        }



        [UIHint("Quantity")]

        [Display(ResourceType = typeof(PropertyNames))]

        public decimal Quantity

        {

            get

            {

                // The quantity goes from the current unit to the saved quantity, then out through
                // this detail's own Conversion.
                return ConversionsHelper.GetDisplayQty(this.Conversion, ConversionsHelper.GetSaveQty(_currentConverionRate, _displayQty));

            }



        }



        [UIHint("Amount")]

        [Display(ResourceType = typeof(PropertyNames))]

        public decimal PriceCost

        {

            get

            {

                // Price or cost goes through the same two steps as Quantity, via the amount
                // helpers.
                return ConversionsHelper.GetDisplayAmount(this.Conversion, ConversionsHelper.GetSaveAmount(_currentConverionRate, _displayPriceCost, 1), 1);



            }

        }

    }



}
