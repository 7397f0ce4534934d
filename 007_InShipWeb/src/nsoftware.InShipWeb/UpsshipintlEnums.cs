/*
 * International shipment COD, label image and NAFTA producer choices as zero-based enums.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
public enum UpsshipintlCODTypes {codtsCash, codtsCheck};
public enum UpsshipintlLabelImageTypes {uitGIF, uitEPL, uitSPL, uitZPL, uitStar};
public enum UpsshipintlNAFTAProducerInfos {piYes, piNo1, piNo2, piNo3};
}
