// Canada Post account record and the public wrappers the Canada Post components use, missing from the tree.
// The account holds the REST gateway URL, the API user name / password (HTTP Basic), the customer number and the
// contract id; the engines read it under the obfuscated names (FM server, FE/Lw user, FG/LZ password, Fr/FO setters,
// FL clear).
namespace MimeCore {
  using System;

  internal sealed class CanadaPostAccountData : ICloneable {
    private string server = "", userId = "", password = "", customerNumber = "", contractId = "";

    public string GetServer() { return server; }
    public void SetServer(string v) { server = v ?? ""; }
    public string GetUserId() { return userId; }
    public void SetUserId(string v) { userId = v ?? ""; }
    public string GetPassword() { return password; }
    public void SetPassword(string v) { password = v ?? ""; }
    public string GetCustomerNumber() { return customerNumber; }
    public void SetCustomerNumber(string v) { customerNumber = v ?? ""; }
    public string GetContractId() { return contractId; }
    public void SetContractId(string v) { contractId = v ?? ""; }

    public string FM() { return server; }
    public void Fr(string v) { SetServer(v); }
    public string FE() { return userId; }
    public string Lw() { return userId; }
    public void FO(string v) { SetUserId(v); }
    public string FG() { return password; }
    public string LZ() { return password; }
    // clears the account
    public void FL() { server = userId = password = customerNumber = contractId = ""; }

    public object Clone() { return MemberwiseClone(); }
  }
}

namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;

  /// <summary>Canada Post web services login.</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class CanadaPostAccount : ICloneable {
    private MimeCore.CanadaPostAccountData obj;
    public CanadaPostAccount() { obj = new MimeCore.CanadaPostAccountData(); }
    internal CanadaPostAccount(MimeCore.CanadaPostAccountData data) { obj = data ?? new MimeCore.CanadaPostAccountData(); }
    internal MimeCore.CanadaPostAccountData Unwrap() { return obj; }
    public string Server { get { return obj.GetServer(); } set { obj.SetServer(value); } }
    public string UserId { get { return obj.GetUserId(); } set { obj.SetUserId(value); } }
    public string Password { get { return obj.GetPassword(); } set { obj.SetPassword(value); } }
    public string CustomerNumber { get { return obj.GetCustomerNumber(); } set { obj.SetCustomerNumber(value); } }
    public string ContractId { get { return obj.GetContractId(); } set { obj.SetContractId(value); } }
    public object Clone() { return new CanadaPostAccount((MimeCore.CanadaPostAccountData)obj.Clone()); }
  }

  /// <summary>One charge (surcharge, tax, option) of a rated service.</summary>
  public class ChargeDetail : ICloneable {
    private MimeCore.ServiceLabel obj;
    public ChargeDetail() { obj = new MimeCore.ServiceLabel(); }
    internal ChargeDetail(MimeCore.ServiceLabel label) { obj = label ?? new MimeCore.ServiceLabel(); }
    internal MimeCore.ServiceLabel Unwrap() { return obj; }
    public string Code { get { return obj.GetCode(); } set { obj.SetCode(value); } }
    public string Name { get { return obj.GetName(); } set { obj.SetName(value); } }
    public string Description { get { return obj.GetDescription(); } set { obj.SetDescription(value); } }
    public object Clone() { return new ChargeDetail((MimeCore.ServiceLabel)obj.Clone()); }
  }
}
