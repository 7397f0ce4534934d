/*
 * Event argument classes for the component's four events, plus the type named as its license
 * provider. The Fire methods in Upsfreightrates fill the internal fields and Charset before
 * raising, and handlers read them through get-only properties. Only Charset and the SSL Accept
 * flag can be set from outside the assembly.
 */
namespace nsoftware.InShip {
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Security;
	using System.Windows.Forms;
	using System.Web.UI;

    public class UpsfreightratesErrorEventArgs : EventArgs {
      public string Charset {
        get {
          return _Charset;
        }
        set {
          _Charset = value;
        }
      }
      protected string _Charset;
      public int ErrorCode {
        get {
          return _ErrorCode;
        }
      }
      /// <summary>
      /// Internal fields are filled only by the Fire methods, so handlers see them as read-only.
      /// </summary>
      internal int _ErrorCode;
      public string Description {
        get {
          return _Description;
        }
      }
      internal string _Description;
    }
    public class UpsfreightratesNotificationEventArgs : EventArgs {
      public string Charset {
        get {
          return _Charset;
        }
        set {
          _Charset = value;
        }
      }
      protected string _Charset;
      public string Message {
        get {
          return _Message;
        }
      }
      internal string _Message;
    }
    public class UpsfreightratesSSLServerAuthenticationEventArgs : EventArgs {
      public string Charset {
        get {
          return _Charset;
        }
        set {
          _Charset = value;
        }
      }
      protected string _Charset;
      public byte[] CertEncoded {
        get {
          return _CertEncodedB;
        }
      }
      internal byte[] _CertEncodedB;
      public string CertSubject {
        get {
          return _CertSubject;
        }
      }
      internal string _CertSubject;
      public string CertIssuer {
        get {
          return _CertIssuer;
        }
      }
      internal string _CertIssuer;
      public string Status {
        get {
          return _Status;
        }
      }
      internal string _Status;
      /// <summary>
      /// Writable so a handler can decide. FireSSLServerAuthentication overwrites the false default
      /// from accept[0] before the handler runs and copies the result back.
      /// </summary>
      public bool Accept {
        get {
          return _Accept;
        }
        set {
          _Accept = value;
        }
      }
      internal bool _Accept = false;
    }
    public class UpsfreightratesSSLStatusEventArgs : EventArgs {
      public string Charset {
        get {
          return _Charset;
        }
        set {
          _Charset = value;
        }
      }
      protected string _Charset;
      public string Message {
        get {
          return _Message;
        }
      }
      internal string _Message;
    }
    /// <summary>
    /// Named by the LicenseProvider attribute on Upsfreightrates. Value returns null for every
    /// name.
    /// </summary>
    public class UpsfreightratesExtraValues {
      public string Value(string valueName) {
        return null;
      }
    }

}
