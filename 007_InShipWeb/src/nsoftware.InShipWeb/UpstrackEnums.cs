/*
 * Tracking identifier kinds as a zero-based enum, with the package tracking number first.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
	public enum UpstrackIdentifierTypes {uitPackageTrackingNumber, uitMasterTrackingNumber, uitReferenceNumber, uitShipmentBookmark};
}
