/*
 * Supplies licensing and designer support, an exception type and event-argument classes for the
 * shipping components. FedexfreightshipExtraValues answers LicenseManager requests. At runtime it
 * reuses a key saved in the license context and copies it into the component's RuntimeLicense.
 * Otherwise it asks LicenseHelper.E for a key and saves it. The event-argument classes expose
 * read-only data, filled through internal fields by the code raising the event. Accept is the only
 * value a handler can write back.
 */
using MimeCore;
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace nsoftware.InShip {
  internal sealed class FedexfreightshipExtraValues : LicenseProvider {
    /// <summary>
    /// Returns null when there is no context. A runtime hit returns a blob built from the saved
    /// key. Every other path returns a blob with no data after trying to record a new key.
    /// </summary>
    public override global::System.ComponentModel.License GetLicense(global::System.ComponentModel.LicenseContext context, global::System.Type type, object instance, bool allowExceptions) {
      int licres = 0;
      LicenseBlob lic_o = null;

      if(null == context) {
        return null;
      }

      if(context.UsageMode == global::System.ComponentModel.LicenseUsageMode.Runtime) {
        string k = null;
        try {
          // A SecurityException from reading the saved key is swallowed, which leaves k null so
          // the fallback below runs.
          k = context.GetSavedLicenseKey(type, null);
        } catch (global::System.Security.SecurityException) {
        }
        if(k != null) {
          // The key is encoded with the system default code page and given a trailing "\0", so the
          // blob's bytes end in a zero byte.
          lic_o = new LicenseBlob(global::System.Text.Encoding.Default.GetBytes(k + "\0"));
          // The instance must be a Fedexfreightship; any other type makes this cast throw.
          Fedexfreightship c = (Fedexfreightship) instance;
          c.RuntimeLicense = k;
        }

        if(lic_o != null) {
          return lic_o;
        }
      }

      // Reached only with lic_o still null, either outside runtime or when no key was saved.
      if(lic_o == null) {
        string user_k = null;
        try {
          // Any exception from the lookup is ignored, so a failed lookup leaves nothing saved.
          user_k = LicenseHelper.E(27, type, ref licres);
        } catch (global::System.Exception) { }

        if(user_k != null) {
          context.SetSavedLicenseKey(type, user_k);
        }
      }

      return new LicenseBlob(null);
    }
  }

  [ComVisible(false)]
  public class AboutFedexfreightshipTypeEditor : ProductLinkEditor {
    public override object EditValue(global::System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) {
      return OpenProductPage(27, context, provider, value);
    }
  }


  [Serializable]
  public class InShipFedexmgrException : InShipException {
    public InShipFedexmgrException() : base() { }
    public InShipFedexmgrException(string msg) : base(msg) { }
    public InShipFedexmgrException(string msg, Exception e) : base(msg, e) { }
    protected InShipFedexmgrException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)] 
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
        base.GetObjectData(info, context);
    }
    /// <summary>
    /// Lets an engine failure be rethrown as this type, as Fedexmgr's properties and methods do.
    /// </summary>
    internal InShipFedexmgrException(EngineException e) : base(e) { }
  }

  public class FedexmgrErrorEventArgs : EventArgs {
    internal String Charset = null;

    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    internal int _ErrorCode = 0;

    public string Description {
      get {
        return _Description;
      }
    }
    internal string _Description = null;

    public FedexmgrErrorEventArgs() {
    }
  }

  public class FedexmgrNotificationEventArgs : EventArgs {
    internal String Charset = null;

    public string Message {
      get {
        return _Message;
      }
    }
    internal string _Message = null;

    public FedexmgrNotificationEventArgs() {
    }
  }

  

  public class FedexmgrSSLServerAuthenticationEventArgs : EventArgs {
    internal String Charset = null;

    public byte[] CertEncodedB {
      get {
        return _CertEncodedB;
      }
    }
    internal byte[] _CertEncodedB = null;

    public string CertEncoded {
        get {
          // Decoded from the raw bytes and Charset on every read; nothing is cached.
          return TextDecoder.x(CertEncodedB, Charset);
        }
    }

    public string CertSubject {
      get {
        return _CertSubject;
      }
    }
    internal string _CertSubject = null;

    public string CertIssuer {
      get {
        return _CertIssuer;
      }
    }
    internal string _CertIssuer = null;

    public string Status {
      get {
        return _Status;
      }
    }
    internal string _Status = null;

    /// <summary>
    /// A handler sets this, and the firing code copies it back into its caller's flag.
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

    public FedexmgrSSLServerAuthenticationEventArgs() {
    }
  }

  public class FedexmgrSSLStatusEventArgs : EventArgs {
    internal String Charset = null;

    public string Message {
      get {
        return _Message;
      }
    }
    internal string _Message = null;

    public FedexmgrSSLStatusEventArgs() {
    }
  }
}
