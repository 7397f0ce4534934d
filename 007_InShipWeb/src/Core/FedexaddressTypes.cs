// Fedexaddress enums missing from the tree, with the codes the engine (LocationSearchClient) maps them to: the search
// criterion (ADDRESS, GEOGRAPHIC_COORDINATES, PHONE_NUMBER), the sort criterion, and a location's carrier and type.
namespace nsoftware.InShip {
  public enum FedexaddressSearchCriterias { sctAddress = 0, sctGeographicCoordinates = 1, sctPhoneNumber = 2 }
  public enum FedexaddressSortCriterias { scDistance = 0, scLatestExpressDropoffTime = 1, scLatestGroundDropoffTime = 2, scLocationType = 3 }
  public enum CarrierTypes { lctFDXC = 0, lctFDXE = 1, lctFDXG = 2, lctFXCC = 3, lctFXFR = 4, lctFXSP = 5 }
  public enum FedExLocationTypes {
    fltAuthorizedShipCenter = 0, fltExpressStation = 1, fltFreightServiceCenter = 2, fltGroundTerminal = 3,
    fltHomeDeliveryStation = 4, fltOffice = 5, fltSelfServiceLocation = 6, fltSmartPostHub = 7
  }
}
