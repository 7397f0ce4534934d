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

  // enums of the shipping/export data wrappers (codes as ShipEnumLabels maps them; unknown codes left unnamed)
  public enum CommercialInvoicePurposes { cipSold = 0, cipGift = 1, cipNotSold = 2, cipPersonalEffects = 3, cipRepairAndReturn = 6, cipSample = 7 }
  public enum CommercialInvoiceTerms { citFca = 0, citFob = 1, citCfr = 3, citCif = 4, citCip = 5, citCpt = 6, citDdp = 8, citDdu = 9, citExw = 12 }
  public enum TCommodityPackagingTypes {
    cptBag = 0, cptBarrel = 2, cptBundle = 3, cptBox = 5, cptBucket = 6, cptCase = 11, cptContainer = 13, cptCrate = 14, cptCarton = 16,
    cptCylinder = 17, cptDrum = 18, cptOther = 20, cptPail = 21, cptPiece = 22, cptPallet = 25, cptReel = 27, cptRoll = 28, cptSkid = 29,
    cptTube = 31, cptTank = 32, cptBasket = 36, cptEnvelope = 37, cptHamper = 38
  }
  public enum TFreightCommodityPackagingTypes {
    fcptOther = 0, fcptBag, fcptBarrel, fcptBasket, fcptBox, fcptBucket, fcptBundle, fcptCarton, fcptCase, fcptContainer, fcptCrate,
    fcptCylinder, fcptDrum, fcptEnvelope, fcptHamper, fcptPail, fcptPallet, fcptPiece, fcptReel, fcptRoll, fcptSkid, fcptTank, fcptTube
  }
  public enum TFreightClass { fc50 = 0, fc55, fc60, fc65, fc70, fc77_5, fc85, fc92_5, fc100, fc110 }
  public enum TFreightGuaranteeTypes { fgtGuaranteedDate = 0, fgtGuaranteedMorning = 1 }
  public enum TExportTypes { etDomestic = 0, etInternational = 1 }
  public enum TPayorTypes { ptSender = 0, ptRecipient = 1, ptThirdParty = 2, ptCollect = 3 }
  public enum TRecipientTypes { rtUnspecified = 0, rtRecipient = 1, rtShipper = 2, rtBroker = 3, rtOther = 4, rtThirdParty = 5 }
  public enum TExceptionCodes { ecUnspecified = 0 }
  public enum TInBondCodes { ibcNotInBond = 0 }
  public enum TCloseReportTypes { crtUnspecified = 0 }
  public enum TFreightReferenceTypes { frtBillOfLadingNumber = 0 }
}
