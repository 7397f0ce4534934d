// The rate-service side of MimeCore.CommodityLine (the record one rated service is kept in; the public ServiceDetail
// wraps it). The tree's CommodityLine holds only its commodity-line members; these are the members the rate engines
// (FedEx obfuscated setters, USPS readable ones) and ServiceDetail call. Account base / net charge share the record's
// Hts / Description fields, as ServiceDetail reads them there.
namespace MimeCore {
  using System;
  using System.Globalization;

  internal partial class CommodityLine {
    private string serviceTypeDescription = "", rateScale = "", rateZone = "", signatureType = "", effectiveNetDiscount = "";
    private string accountTotalDiscount = "", accountTotalSurcharge = "", accountFromCurrency = "", accountIntoCurrency = "", accountExchangeRate = "";
    private string listBaseCharge = "", listNetCharge = "", listTotalDiscount = "", listTotalSurcharge = "";
    private string listFromCurrency = "", listIntoCurrency = "", listExchangeRate = "";
    private string deliveryDate = "", deliveryDay = "", deliveryTime = "", transitTime = "", aggregate = "", shipDate = "", shipTime = "";
    private string commitments = "", customerCenterCutoff = "", guaranteedDescription = "", indemnityCoverage = "";
    private string insuranceComment = "", insuranceCost = "", maxDimensions = "", maxWeight = "", packagingType = "";
    private string elementPath = "", guaranteed = "";
    private int serviceType, businessDays, delayDays, holidays, restDays, classId;

    // ServiceDetail
    public string GetAccountTotalDiscount() { return accountTotalDiscount; }
    public string GetAccountTotalSurcharge() { return accountTotalSurcharge; }
    public string GetAggregate() { return aggregate; }
    public int GetBusinessDays() { return businessDays; }
    public string GetCommitments() { return commitments; }
    public string GetCustomerCenterCutoff() { return customerCenterCutoff; }
    public int GetDelayDays() { return delayDays; }
    public string GetDeliveryDate() { return deliveryDate; }
    public string GetDeliveryDay() { return deliveryDay; }
    public string GetDeliveryTime() { return deliveryTime; }
    public string GetEffectiveNetDiscount() { return effectiveNetDiscount; }
    public string GetGuaranteedDescription() { return guaranteedDescription; }
    public int GetHolidays() { return holidays; }
    public string GetIndemnityCoverage() { return indemnityCoverage; }
    public string GetInsuranceComment() { return insuranceComment; }
    public string GetInsuranceCost() { return insuranceCost; }
    public string GetListBaseCharge() { return listBaseCharge; }
    public string GetListNetCharge() { return listNetCharge; }
    public string GetListTotalDiscount() { return listTotalDiscount; }
    public string GetListTotalSurcharge() { return listTotalSurcharge; }
    public string GetMaxDimensions() { return maxDimensions; }
    public string GetMaxWeight() { return maxWeight; }
    public string GetPackagingType() { return packagingType; }
    public string GetRateScale() { return rateScale; }
    public string GetRateZone() { return rateZone; }
    public int GetRestDays() { return restDays; }
    public int GetServiceType() { return serviceType; }
    public string GetServiceTypeDescription() { return serviceTypeDescription; }
    public string GetShipDate() { return shipDate; }
    public string GetShipTime() { return shipTime; }
    public string GetSignatureType() { return signatureType; }
    public string GetTransitTime() { return transitTime; }

    // setters under the names the engines use
    public void SetServiceType(int v) { serviceType = v; }
    public void SetServiceName(string v) { serviceTypeDescription = v ?? ""; }
    public void SetRate(string v) { listNetCharge = v ?? ""; }
    public void SetCommercialRate(string v) { SetDescription(v ?? ""); }
    public string CommercialRate() { return Description(); }
    public void SetCommitment(string v) { commitments = v ?? ""; }
    public void SetMaxDimensions(string v) { maxDimensions = v ?? ""; }
    public void SetMaxWeight(string v) { maxWeight = v ?? ""; }
    public void SetMailType(string v) { packagingType = v ?? ""; }
    public void SetInsurance(string v) { insuranceCost = v ?? ""; }
    public void SetInsuranceComment(string v) { insuranceComment = v ?? ""; }
    public void SetIndemnityCoverage(string v) { indemnityCoverage = v ?? ""; }
    public void SetClassId(int v) { classId = v; }
    public int ClassId() { return classId; }
    public void SetDeliveryDate(string v) { deliveryDate = v ?? ""; }
    public void SetDeliveryDay(string v) { deliveryDay = v ?? ""; }
    public void SetDeliveryTime(string v) { deliveryTime = v ?? ""; }
    public void SetTransitTime(string v) { transitTime = v ?? ""; }
    public void SetBusinessDays(int v) { businessDays = v; }
    public void SetDelayDays(int v) { delayDays = v; }
    public void SetHolidays(int v) { holidays = v; }
    public void SetRestDays(int v) { restDays = v; }
    public void SetGuaranteedDescription(string v) { guaranteedDescription = v ?? ""; }
    public void SetCustomerCenterCutoff(string v) { customerCenterCutoff = v ?? ""; }
    public void SetShipDate(string v) { shipDate = v ?? ""; }
    public void SetShipTime(string v) { shipTime = v ?? ""; }
    public void SetListBaseCharge(string v) { listBaseCharge = v ?? ""; }
    public void SetListNetCharge(string v) { listNetCharge = v ?? ""; }
    public void SetAccountBaseCharge(string v) { SetHts(v ?? ""); }
    public void SetAccountNetCharge(string v) { SetDescription(v ?? ""); }
    public void SetAccountTotalDiscount(string v) { accountTotalDiscount = v ?? ""; }
    public void SetAccountTotalSurcharge(string v) { accountTotalSurcharge = v ?? ""; }
    public void SetRateScale(string v) { rateScale = v ?? ""; }
    public void SetRateZone(string v) { rateZone = v ?? ""; }
    public void SetAggregate(string v) { aggregate = v ?? ""; }

    // Canada Post price quote (RateQuoteRequest)
    public void SetElementPath(string v) { elementPath = v ?? ""; }
    public string GetElementPath() { return elementPath; }
    public void SetServiceCode(int v) { serviceType = v; }
    public void SetBaseCharge(string v) { SetHts(v ?? ""); }
    public void SetTotalDue(string v) { SetDescription(v ?? ""); }
    public void SetDiscounts(string v) { accountTotalDiscount = v ?? ""; }
    public void SetSurcharges(string v) { accountTotalSurcharge = v ?? ""; }
    public void SetGuaranteed(string v) { guaranteed = v ?? ""; guaranteedDescription = guaranteed; }

    // FedEx rate reply (RateReplyXmlWriter)
    public void xy(string v) { serviceTypeDescription = v ?? ""; }
    public string xx() { return serviceTypeDescription; }
    public void xv(int v) { serviceType = v; }
    public void xu(string v) { rateScale = v ?? ""; }
    public void xr(string v) { rateZone = v ?? ""; }
    public void xb(string v) { signatureType = v ?? ""; }
    public void FA(string v) { effectiveNetDiscount = v ?? ""; }
    public void Fu(string v) { SetHts(v ?? ""); }
    public void Fr(string v) { SetDescription(v ?? ""); }
    public void Fq(string v) { accountTotalDiscount = v ?? ""; }
    public void Fv(string v) { accountTotalSurcharge = v ?? ""; }
    public void xn(string v) { accountFromCurrency = v ?? ""; }
    public void xT(string v) { accountIntoCurrency = v ?? ""; }
    public void xj(string v) { accountExchangeRate = v ?? ""; }
    public void xM(string v) { listBaseCharge = v ?? ""; }
    public void xE(string v) { listNetCharge = v ?? ""; }
    public void xL(string v) { listTotalDiscount = v ?? ""; }
    public void xF(string v) { listTotalSurcharge = v ?? ""; }
    public void xA(string v) { listFromCurrency = v ?? ""; }
    public void xS(string v) { listIntoCurrency = v ?? ""; }
    public void xP(string v) { listExchangeRate = v ?? ""; }
    public void Fn(string v) { deliveryDate = v ?? ""; }
    public void FT(string v) { deliveryDay = v ?? ""; }
    public void xI(string v) { transitTime = v ?? ""; }
    public void Fy(string v) { aggregate = v ?? ""; }
    // UPS rate and time-in-transit replies (ShipmentQuery)
    public int xF() { return serviceType; }
    public void Fj(string v) { deliveryTime = v ?? ""; }
    public void FS(string v) { guaranteed = v ?? ""; guaranteedDescription = guaranteed; }
    public void FI(string v) { customerCenterCutoff = v ?? ""; }
    public void FH(int v) { businessDays = v; }
    public void xq(int v) { restDays = v; }
    public void FP(int v) { holidays = v; }
    public void FK(int v) { delayDays = v; }
    public void xH(string v) { shipDate = v ?? ""; }
    public void xd(string v) { shipTime = v ?? ""; }
    // Config("AccountFromCurrency[i]") ... reads
    public string xv() { return accountFromCurrency; }
    public string xy() { return accountIntoCurrency; }
    public string xH() { return accountExchangeRate; }
    public string xd() { return listFromCurrency; }
    public string xb() { return listIntoCurrency; }
    public string xI() { return listExchangeRate; }
  }
}
