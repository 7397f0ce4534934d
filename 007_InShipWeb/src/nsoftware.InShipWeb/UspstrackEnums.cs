/*
 * Tracking postage provider and request type choices as zero-based enums.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
public enum UspstrackPostageProviders {ppNone, ppEndicia};
public enum UspstrackRequestTypes {rtDetail, rtSummary};
}
