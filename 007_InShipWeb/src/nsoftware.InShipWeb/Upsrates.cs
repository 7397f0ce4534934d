using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
public enum UpsratesCODTypes {codtsCash, codtsCheck};
public enum UpsratesCustomerTypes {ccShipperNumber, ccDaily, ccRetail, ccStandard};
public enum UpsratesPickupTypes {ptDailyPickup, ptCustomerCounter, ptOneTimePickup, ptOnCallAir, ptLetterCenter, ptAirServiceCenter};
}
