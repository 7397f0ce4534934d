using System.Drawing.Design;
using MimeCore;
using nsoftware.async;

namespace nsoftware.InShip{
public enum UpsfreightshipCODTypes {fcodtsCertifiedCheck, fcodtsCash, fcodtsCompanyCheck};
public enum UpsfreightshipServiceTypes {stUPSFreight, stUPSFreightGuaranteed};
}
