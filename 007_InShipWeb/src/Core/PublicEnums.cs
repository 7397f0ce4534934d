// Public enums the components and their callers (002 ShippingRateEstimator) use, missing from the tree. Values are the
// engine's codes (see ShipEnumLabels / CodeTables): only the members whose code is known are named.
namespace nsoftware.InShip {
  /// <summary>Carrier service (FedEx codes 10-31 as the engine maps them).</summary>
  public enum ServiceTypes {
    stUnspecified = 0,
    stFedExPriorityOvernight = 10, stFedExStandardOvernight = 11, stFedExFirstOvernight = 12, stFedEx2Day = 13,
    stFedExExpressSaver = 14, stFedExGround = 15, stFedExGroundHomeDelivery = 16, stFedEx1DayFreight = 17,
    stFedEx2DayFreight = 18, stFedEx3DayFreight = 19, stFedExInternationalPriority = 20, stFedExInternationalEconomy = 21,
    stFedExInternationalFirst = 22, stFedExInternationalPriorityFreight = 23, stFedExInternationalEconomyFreight = 24,
    stFedExEuropeFirstInternationalPriority = 25, stFedExSmartPost = 26, stFedEx2DayAM = 27, stFedExFirstFreight = 28,
    stFedExFreightEconomy = 30, stFedExFreightPriority = 31
  }

  /// <summary>Packaging of a package (FedEx / UPS codes as the engine maps them).</summary>
  public enum TPackagingTypes {
    ptNone = 0, ptLetter = 2, ptPak = 11, ptBox = 12, ptBox10Kg = 13, ptBox25Kg = 14, ptSmallExpressBox = 15,
    ptMediumExpressBox = 16, ptLargeExpressBox = 17, ptTube = 28, ptPallet = 30, ptYourPackaging = 31
  }

  /// <summary>Collect-on-delivery payment type of a package.</summary>
  public enum TPCODTypes { codtpAny = 0, codtpCash = 1, codtpGuaranteedFunds = 2, codtpCompanyCheck = 3, codtpPersonalCheck = 4 }

  /// <summary>Delivery signature option of a package.</summary>
  public enum TSignatureTypes { stServiceDefault = 0, stAdult = 1, stDirect = 2, stIndirect = 3, stNoSignatureRequired = 4 }

  /// <summary>Package size (USPS).</summary>
  public enum TPackages { psRegular = 0, psLarge = 1 }

  public enum FedexratesCODTypes { codtAny = 0, codtCash = 1, codtGuaranteedFunds = 2, codtCompanyCheck = 3, codtPersonalCheck = 4 }
  public enum FedexratesDropoffTypes { ddtRegularPickup = 0, ddtRequestCourier = 1, ddtDropBox = 2, ddtBusinessServiceCenter = 3, ddtStation = 4 }
  public enum FedexratesHomeDeliveryTypes { hdtAppointment = 0, hdtDateCertain = 1, hdtEvening = 2 }
  public enum FedexratesRateTypes { rtList = 0, rtPreferred = 2 }

  /// <summary>What Canadaposttrack's TrackingNumber holds (the engine's tracking modes).</summary>
  public enum CanadaposttrackIdentifierTypes { itTrackingNumber = 0, itDNC = 1, itReferenceNumber = 2 }
}
