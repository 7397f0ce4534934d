/*
 * Label image, pickup container and payment choices as zero-based enums.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
public enum UpsshipLabelImageTypes {uitGIF, uitEPL, uitSPL, uitZPL, uitStar};
public enum UpsshipPickupContainerTypes {pccPackage, pccLetter, pccPallet};
/// <summary>
/// ppmNone is 0, which is the enum's default value.
/// </summary>
public enum UpsshipPickupPaymentMethods {ppmNone, ppmAccount, ppmTrackingNumber, ppmCheckOrMoneyOrder};
}
