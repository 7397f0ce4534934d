/*
 * Quantity kinds valued 0 to 5, with Available as the default 0.
 */
namespace FenneNix
{
    public enum QtyTypeEnum
    {
        Available = 0,
        Shippable = 1,
        Owned = 2,
        OnHand = 3,
        NetMovement = 4,
        AvailableAndUnavailable = 5
    }
}
