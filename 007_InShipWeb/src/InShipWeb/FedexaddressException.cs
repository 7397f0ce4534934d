/*
 * Defines the exception type of the Fedexaddress control and the argument classes for its four
 * events. The exception adds no state; each constructor forwards a message, inner exception,
 * serialization data or engine error to InShipException. Each args class exposes read-only
 * properties over internal fields that the control's Fire methods fill before invoking handlers.
 * Only the SSL server authentication args accept a value back, through Accept, and only they use
 * Charset, to decode the certificate bytes.
 */
using System;
using System.Web.UI;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip {
  /// <summary>
  /// The Serializable attribute and the protected (info, context) constructor let the exception be
  /// serialized. With no added fields, base handling covers everything.
  /// </summary>
  [Serializable()]
  public class InShipFedexaddressException : InShipException
    {
      public InShipFedexaddressException()
      {
      }

      //exception message
      public InShipFedexaddressException(System.String msg) : base(msg)
      {
      }

      //exception message and the exception that is the cause of the current exception
      public InShipFedexaddressException(System.String msg, System.Exception e) : base(msg, e)
      {
      }

      protected InShipFedexaddressException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }

      /// <summary>
      /// Only calls the base. The attribute demands serialization formatter permission from whoever
      /// requests the data.
      /// </summary>
      [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
      public override void GetObjectData(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
      {
        base.GetObjectData(info, context);
      }

      //the exception that is the cause of the current exception
      internal InShipFedexaddressException(EngineException e) : base(e)
      {
      }

    }

    /// <summary>
    /// Handlers can only read ErrorCode and Description. Charset is filled only when FireError
    /// builds these args, not when they are built for a failed handler.
    /// </summary>
    public class FedexaddressErrorEventArgs : EventArgs
    {
        internal String Charset = null;

    public int ErrorCode
    {
      get    {
        return _ErrorCode;
      }
    }
    internal int _ErrorCode = 0;

    public string Description
    {
      get    {
        return _Description;
      }
    }
    internal string _Description = null;

    public FedexaddressErrorEventArgs() {}
    }

    public class FedexaddressNotificationEventArgs : EventArgs
    {
        internal String Charset = null;

    public string Message
    {
      get    {
        return _Message;
      }
    }
    internal string _Message = null;

    public FedexaddressNotificationEventArgs() {}
    }

    public class FedexaddressSSLServerAuthenticationEventArgs : EventArgs
    {
        internal String Charset = null;

    public string CertEncoded
    {
      // Decodes CertEncodedB on each read with TextDecoder and the Charset the control copied from
      // obj.
      get    {
        return TextDecoder.Decode(CertEncodedB, Charset);
      }
    }

    public byte[] CertEncodedB
    {
      get    {
        return _CertEncodedB;
      }
    }
    internal byte[] _CertEncodedB = null;

    public string CertSubject
    {
      get    {
        return _CertSubject;
      }
    }
    internal string _CertSubject = null;

    public string CertIssuer
    {
      get    {
        return _CertIssuer;
      }
    }
    internal string _CertIssuer = null;

    public string Status
    {
      get    {
        return _Status;
      }
    }
    internal string _Status = null;

    /// <summary>
    /// The only writable member of these args. FireSSLServerAuthentication copies its final value
    /// back into the caller's accept array.
    /// </summary>
    public bool Accept
    {
      get    {
        return _Accept;
      }
      set    {
        _Accept = value;
      }
    }
    /// <summary>
    /// The false default is always overwritten from accept[0] before the handler runs.
    /// </summary>
    internal bool _Accept = false;

    public FedexaddressSSLServerAuthenticationEventArgs() {}
    }

    public class FedexaddressSSLStatusEventArgs : EventArgs
    {
        internal String Charset = null;

    public string Message
    {
      get    {
        return _Message;
      }
    }
    internal string _Message = null;

    public FedexaddressSSLStatusEventArgs() {}
    }
}
