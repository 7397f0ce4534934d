/*
 * Rate-request COD, customer and pickup choices as zero-based enums.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
public enum UpsratesCODTypes {codtsCash, codtsCheck};
public enum UpsratesCustomerTypes {ctShipperNumber, ctDaily, ctRetail, ctOccasional};
/// <summary>
/// ptAirServiceCenter is 5, the sixth member.
/// </summary>
public enum UpsratesPickupTypes {ptDailyPickup, ptCustomerCounter, ptOneTimePickup, ptOnCallAir, ptLetterCenter, ptAirServiceCenter};
}
