// Canadapostaddress's satellites missing from the tree: its event args (on the pattern of the other components) and
// the public post-office location list over the engine's records (MimeCore.ShippingRequest as PostOfficeLocator fills it).
namespace nsoftware.InShip {
  using System;
  using System.Collections;
  using System.Collections.Generic;

  [Serializable]
  public class InShipCanadapostaddressException : InShipException {
    public InShipCanadapostaddressException() : base() { }
    public InShipCanadapostaddressException(string msg) : base(msg) { }
    public InShipCanadapostaddressException(string msg, Exception e) : base(msg, e) { }
    protected InShipCanadapostaddressException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipCanadapostaddressException(MimeCore.EngineException e) : base(e) { }
  }

  public class CanadapostaddressErrorEventArgs : EventArgs {
    public int ErrorCode { get { return _ErrorCode; } }
    public String Description { get { return _Description; } }
    internal String Charset = null;
    internal int _ErrorCode = 0;
    internal String _Description = null;
  }
  public class CanadapostaddressNotificationEventArgs : EventArgs {
    public String Message { get { return _Message; } }
    internal String Charset = null;
    internal String _Message = null;
  }
  public class CanadapostaddressSSLServerAuthenticationEventArgs : EventArgs {
    public byte[] CertEncodedB { get { return _CertEncodedB; } }
    public String CertEncoded { get { return MimeCore.TextDecoder.x(CertEncodedB, Charset); } }
    public String CertSubject { get { return _CertSubject; } }
    public String CertIssuer { get { return _CertIssuer; } }
    public String Status { get { return _Status; } }
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
    internal String Charset = null;
    internal byte[] _CertEncodedB = null;
    internal String _CertSubject = null;
    internal String _CertIssuer = null;
    internal String _Status = null;
    internal bool _Accept = false;
  }
  public class CanadapostaddressSSLStatusEventArgs : EventArgs {
    public String Message { get { return _Message; } }
    internal String Charset = null;
    internal String _Message = null;
  }

  /// <summary>A Canada Post office found by Canadapostaddress.FindLocations.</summary>
  public class CanadaPostLocationDetail {
    private MimeCore.ShippingRequest obj;
    internal CanadaPostLocationDetail(MimeCore.ShippingRequest office) { obj = office; }
    public string Name { get { return obj.GetReference(); } }
    public string OfficeId { get { return obj.GetNote(); } }
    public string Location { get { return obj.GetSender(); } }
    public string OfficeAddress { get { return obj.GetRecipientCompany(); } }
    public string City { get { return obj.GetRecipientName(); } }
    public string Province { get { return obj.GetRecipientAddress(); } }
    public string PostalCode { get { return obj.GetRecipientPhone(); } }
    public string Coordinates { get { return obj.GetReturnTo(); } }
    public string Distance { get { return obj.GetDestination(); } }
    public bool BilingualDesignation { get { return obj.IsReturnRequested(); } }
  }

  /// <summary>The post offices of the last FindLocations reply (read-only view of the engine's list).</summary>
  public sealed class CanadaPostLocationDetailList : IEnumerable<CanadaPostLocationDetail> {
    private IList m_List;
    internal CanadaPostLocationDetailList(IList list, bool readOnly) { m_List = list; }
    public int Count { get { return m_List.Count; } }
    public CanadaPostLocationDetail this[int index] { get { return new CanadaPostLocationDetail((MimeCore.ShippingRequest)m_List[index]); } }
    public IEnumerator<CanadaPostLocationDetail> GetEnumerator() { for (int i = 0; i < m_List.Count; i++) yield return this[i]; }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}
