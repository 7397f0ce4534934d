/*
 * International shipment choices for contents, delivery, image layout, label type, non-delivery
 * option and postage provider, as zero-based enums.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
/// <summary>
/// ctMerchandise comes last, so its value is 5.
/// </summary>
public enum UspsshipintlContents {ctSample, ctGift, ctDocuments, ctReturn, ctOther, ctMerchandise};
public enum UspsshipintlDeliveryTypes {dtAirmail, dtSurface};
public enum UspsshipintlImageLayouts {ilOnePerFile, ilAllInOneFile, ilTrimOnePerFile, ilTrimAllInOneFile};
public enum UspsshipintlLabelImageTypes {sitNone, sitTIF, sitJPG, sitPDF, sitGIF, sitEPL, sitPNG, sitZPL};
public enum UspsshipintlNonDeliveryOptions {ndoReturn, ndoRedirect, ndoAbandon};
public enum UspsshipintlPostageProviders {ppNone, ppEndicia};
}
