using System.Drawing.Design;
using MimeCore;
using nsoftware.async;

namespace nsoftware.InShip{
public enum UspsratesPostageProviders {ppNone, ppEndicia};
}
