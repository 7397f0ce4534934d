using System.Drawing.Design;
using MimeCore;
using nsoftware.async;

namespace nsoftware.InShip{
public enum UspstrackPostageProviders {ppNone, ppEndicia};
public enum UspstrackRequestTypes {rtDetail, rtSummary};
}
