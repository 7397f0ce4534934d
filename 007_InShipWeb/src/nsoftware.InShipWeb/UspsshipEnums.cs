/*
 * Label image type, package location and postage provider choices as zero-based enums.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
public enum UspsshipLabelImageTypes {sitNone, sitTIF, sitJPG, sitPDF, sitGIF, sitEPL, sitPNG, sitZPL};
/// <summary>
/// plNotSet is 0, which is the default.
/// </summary>
public enum UspsshipPackageLocations {plNotSet, plFrontDoor, plBackDoor, plSideDoor, plKnockOnDoor, plMailRoom, plOffice, plReception, plInMailbox, plOther};
public enum UspsshipPostageProviders {ppNone, ppEndicia};
}
