/*
 * Postage provider choice for rates: ppNone is 0, the default, and ppEndicia is 1.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
public enum UspsratesPostageProviders {ppNone, ppEndicia};
}
