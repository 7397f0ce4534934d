/*
 * Forecast grouping choices, from None at 0 up to CustomerAndShipTo at 3.
 */
namespace FenneNix
{
    public enum ForecastGroupingTypeEnum
    {
        None = 0,
        Location = 1,
        Customer = 2,
        CustomerAndShipTo = 3
    }
}
