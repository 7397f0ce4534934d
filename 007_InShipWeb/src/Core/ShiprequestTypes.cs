// Shiprequest satellites missing from the tree, on the pattern of the other components: the exception, the redirect
// policy (values as HttpConnection reads them: 0 never, 1 always, 2 same scheme), the event args the component fills,
// and the lists its properties hand out over the engine's records (headers, parameters, XML namespaces/attributes/children).
namespace nsoftware.InShip {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using MimeCore;

  [Serializable]
  public class InShipShiprequestException : InShipException {
    public InShipShiprequestException() : base() { }
    public InShipShiprequestException(string msg) : base(msg) { }
    public InShipShiprequestException(string msg, Exception e) : base(msg, e) { }
    protected InShipShiprequestException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipShiprequestException(EngineException e) : base(e) { }
  }

  public enum ShiprequestFollowRedirects { frNever = 0, frAlways = 1, frSameScheme = 2 }

  /// <summary>A list over one of the engine's record lists; each record is shown through its public wrapper.</summary>
  public abstract class RecordList<T> : IEnumerable<T> {
    private readonly IList list;
    private readonly bool readOnly;
    internal RecordList(IList list, bool readOnly) { this.list = list; this.readOnly = readOnly; }
    internal abstract T Wrap(object record);
    internal abstract object Unwrap(T item);
    public int Count { get { return list.Count; } }
    public T this[int index] {
      get { return Wrap(list[index]); }
      set { Check(); list[index] = Unwrap(value); }
    }
    public void Add(T item) { Check(); list.Add(Unwrap(item)); }
    public void RemoveAt(int index) { Check(); list.RemoveAt(index); }
    public void Clear() { Check(); list.Clear(); }
    private void Check() { if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only."); }
    public IEnumerator<T> GetEnumerator() { for (int i = 0; i < list.Count; i++) yield return Wrap(list[i]); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  /// <summary>An HTTP header received from the server.</summary>
  public class Header {
    internal readonly HeaderEntry obj;
    internal Header(HeaderEntry obj) { this.obj = obj; }
    public Header(string field, string value) { obj = new HeaderEntry(field, value); }
    public string Field { get { return obj.A(); } }
    public string Value { get { return obj.S(); } }
  }
  public sealed class HeaderList : RecordList<Header> {
    internal HeaderList(IList list, bool readOnly) : base(list, readOnly) { }
    internal override Header Wrap(object record) { return new Header((HeaderEntry)record); }
    internal override object Unwrap(Header item) { return item.obj; }
  }

  /// <summary>A name/value parameter sent with the request.</summary>
  public class ShipParam {
    internal readonly FilingNote obj;
    internal ShipParam(FilingNote obj) { this.obj = obj; }
    public ShipParam() { obj = new FilingNote(); }
    public ShipParam(string name, string value) : this() { Name = name; Value = value; }
    public string Name { get { return obj.Key(); } set { obj.SetKey(value); } }
    public string Value { get { return obj.Text(); } set { obj.SetText(value); } }
  }
  public sealed class ShipParamList : RecordList<ShipParam> {
    internal ShipParamList(IList list, bool readOnly) : base(list, readOnly) { }
    internal override ShipParam Wrap(object record) { return new ShipParam((FilingNote)record); }
    internal override object Unwrap(ShipParam item) { return item.obj; }
  }

  /// <summary>An attribute of the current XML element.</summary>
  public class XMLAttribute {
    internal readonly MarkupAttribute obj;
    internal XMLAttribute(MarkupAttribute obj) { this.obj = obj; }
    public string Name { get { return obj.GetLocalName(); } }
    public string Namespace { get { return obj.GetNamespaceUri(); } }
    public string Prefix { get { return obj.GetPrefix(); } }
    public string Value { get { return obj.GetValue(); } }
  }
  public sealed class XMLAttributeList : RecordList<XMLAttribute> {
    internal XMLAttributeList(IList list, bool readOnly) : base(list, readOnly) { }
    internal override XMLAttribute Wrap(object record) { return new XMLAttribute((MarkupAttribute)record); }
    internal override object Unwrap(XMLAttribute item) { return item.obj; }
  }

  /// <summary>A child element of the current XML element.</summary>
  public class XMLElement {
    internal readonly DomNode obj;
    internal XMLElement(DomNode obj) { this.obj = obj; }
    public string Name { get { return obj.GetName(); } }
    public string XPath { get { return obj.GetPath(); } }
    public string XText { get { return obj.GetText(); } }
  }
  public sealed class XMLElementList : RecordList<XMLElement> {
    internal XMLElementList(IList list, bool readOnly) : base(list, readOnly) { }
    internal override XMLElement Wrap(object record) { return new XMLElement((DomNode)record); }
    internal override object Unwrap(XMLElement item) { return item.obj; }
  }

  /// <summary>A namespace declaration in scope (prefix and URI).</summary>
  public class XMLNamespace {
    internal readonly MarkupAttribute obj;
    internal XMLNamespace(MarkupAttribute obj) { this.obj = obj; }
    public string Prefix { get { return obj.GetLocalName(); } }
    public string URI { get { return obj.GetValue(); } }
  }
  public sealed class XMLNamespaceList : RecordList<XMLNamespace> {
    internal XMLNamespaceList(IList list, bool readOnly) : base(list, readOnly) { }
    internal override XMLNamespace Wrap(object record) { return new XMLNamespace((MarkupAttribute)record); }
    internal override object Unwrap(XMLNamespace item) { return item.obj; }
  }

  public class ShiprequestCharactersEventArgs : EventArgs {
    internal string Charset = null;
    public byte[] TextB { get { return _TextB; } }
    public string Text { get { return TextDecoder.x(_TextB, Charset); } }
    internal byte[] _TextB = null;
  }

  public class ShiprequestCommentEventArgs : EventArgs {
    internal string Charset = null;
    public string Text { get { return _Text; } }
    internal string _Text;
  }

  public class ShiprequestConnectedEventArgs : EventArgs {
    internal string Charset = null;
    public int StatusCode { get { return _StatusCode; } }
    internal int _StatusCode;
    public string Description { get { return _Description; } }
    internal string _Description;
  }

  public class ShiprequestConnectionStatusEventArgs : EventArgs {
    internal string Charset = null;
    public string ConnectionEvent { get { return _ConnectionEvent; } }
    internal string _ConnectionEvent;
    public int StatusCode { get { return _StatusCode; } }
    internal int _StatusCode;
    public string Description { get { return _Description; } }
    internal string _Description;
  }

  public class ShiprequestDisconnectedEventArgs : EventArgs {
    internal string Charset = null;
    public int StatusCode { get { return _StatusCode; } }
    internal int _StatusCode;
    public string Description { get { return _Description; } }
    internal string _Description;
  }

  public class ShiprequestEndElementEventArgs : EventArgs {
    internal string Charset = null;
    public string Namespace { get { return _Namespace; } }
    internal string _Namespace;
    public string Element { get { return _Element; } }
    internal string _Element;
    public string QName { get { return _QName; } }
    internal string _QName;
    public bool IsEmpty { get { return _IsEmpty; } }
    internal bool _IsEmpty;
  }

  public class ShiprequestEndPrefixMappingEventArgs : EventArgs {
    internal string Charset = null;
    public string Prefix { get { return _Prefix; } }
    internal string _Prefix;
  }

  public class ShiprequestErrorEventArgs : EventArgs {
    internal string Charset = null;
    public int ErrorCode { get { return _ErrorCode; } }
    internal int _ErrorCode;
    public string Description { get { return _Description; } }
    internal string _Description;
  }

  public class ShiprequestEvalEntityEventArgs : EventArgs {
    internal string Charset = null;
    public string Entity { get { return _Entity; } }
    internal string _Entity;
    public string Value { get { return _Value; } set { _Value = value; } }
    internal string _Value;
  }

  public class ShiprequestHeaderEventArgs : EventArgs {
    internal string Charset = null;
    public string Field { get { return _Field; } }
    internal string _Field;
    public string Value { get { return _Value; } }
    internal string _Value;
  }

  public class ShiprequestIgnorableWhitespaceEventArgs : EventArgs {
    internal string Charset = null;
    public string Text { get { return _Text; } }
    internal string _Text;
  }

  public class ShiprequestMetaEventArgs : EventArgs {
    internal string Charset = null;
    public string Text { get { return _Text; } }
    internal string _Text;
  }

  public class ShiprequestPIEventArgs : EventArgs {
    internal string Charset = null;
    public string Text { get { return _Text; } }
    internal string _Text;
  }

  public class ShiprequestRedirectEventArgs : EventArgs {
    internal string Charset = null;
    public string Location { get { return _Location; } }
    internal string _Location;
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
    internal bool _Accept;
  }

  public class ShiprequestSetCookieEventArgs : EventArgs {
    internal string Charset = null;
    public string Name { get { return _Name; } }
    internal string _Name;
    public string Value { get { return _Value; } }
    internal string _Value;
    public string Expires { get { return _Expires; } }
    internal string _Expires;
    public string Domain { get { return _Domain; } }
    internal string _Domain;
    public string Path { get { return _Path; } }
    internal string _Path;
    public bool Secure { get { return _Secure; } }
    internal bool _Secure;
  }

  public class ShiprequestSpecialSectionEventArgs : EventArgs {
    internal string Charset = null;
    public string SectionId { get { return _SectionId; } }
    internal string _SectionId;
    public string Text { get { return _Text; } }
    internal string _Text;
  }

  public class ShiprequestSSLServerAuthenticationEventArgs : EventArgs {
    internal string Charset = null;
    public byte[] CertEncodedB { get { return _CertEncodedB; } }
    public string CertEncoded { get { return TextDecoder.x(_CertEncodedB, Charset); } }
    internal byte[] _CertEncodedB = null;
    public string CertSubject { get { return _CertSubject; } }
    internal string _CertSubject;
    public string CertIssuer { get { return _CertIssuer; } }
    internal string _CertIssuer;
    public string Status { get { return _Status; } }
    internal string _Status;
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
    internal bool _Accept;
  }

  public class ShiprequestSSLStatusEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message;
  }

  public class ShiprequestStartElementEventArgs : EventArgs {
    internal string Charset = null;
    public string Namespace { get { return _Namespace; } }
    internal string _Namespace;
    public string Element { get { return _Element; } }
    internal string _Element;
    public string QName { get { return _QName; } }
    internal string _QName;
    public bool IsEmpty { get { return _IsEmpty; } }
    internal bool _IsEmpty;
  }

  public class ShiprequestStartPrefixMappingEventArgs : EventArgs {
    internal string Charset = null;
    public string Prefix { get { return _Prefix; } }
    internal string _Prefix;
    public string URI { get { return _URI; } }
    internal string _URI;
  }

  public class ShiprequestStatusEventArgs : EventArgs {
    internal string Charset = null;
    public string HTTPVersion { get { return _HTTPVersion; } }
    internal string _HTTPVersion;
    public int StatusCode { get { return _StatusCode; } }
    internal int _StatusCode;
    public string Description { get { return _Description; } }
    internal string _Description;
  }

}
