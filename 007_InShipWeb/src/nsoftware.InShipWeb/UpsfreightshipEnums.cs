/*
 * Freight COD and service choices as enums whose members count from zero.
 */
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip{
public enum UpsfreightshipCODTypes {fcodtsCertifiedCheck, fcodtsCash, fcodtsCompanyCheck};
public enum UpsfreightshipServiceTypes {stUPSFreight, stUPSFreightGuaranteed};
}
