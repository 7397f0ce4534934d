/*
 * Defines the exception type and two event-argument classes for a freight-rates component, shaped
 * like their Fedexaddress counterparts. The exception adds no state and forwards every constructor
 * to InShipException, including the internal one that takes an engine error. The args classes
 * expose read-only properties over internal fields, so only code in this assembly can set them;
 * their Charset fields are not read by any shown member.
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
  /// Serialization relies on the base: the protected constructor and the GetObjectData override
  /// only pass info and context through.
  /// </summary>
  [Serializable()]
  public class InShipFedexfreightratesException : InShipException
    {
      public InShipFedexfreightratesException()
      {
      }

      //exception message
      public InShipFedexfreightratesException(System.String msg) : base(msg)
      {
      }

      //exception message and the exception that is the cause of the current exception
      public InShipFedexfreightratesException(System.String msg, System.Exception e) : base(msg, e)
      {
      }

      protected InShipFedexfreightratesException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }

      [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
      public override void GetObjectData(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
      {
        base.GetObjectData(info, context);
      }

      //the exception that is the cause of the current exception
      internal InShipFedexfreightratesException(EngineException e) : base(e)
      {
      }

    }

    /// <summary>
    /// ErrorCode reads 0 and Description reads null until code in this assembly assigns _ErrorCode
    /// and _Description.
    /// </summary>
    public class FedexfreightratesErrorEventArgs : EventArgs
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

    public FedexfreightratesErrorEventArgs() {}
    }

    /// <summary>
    /// Message reads null until code in this assembly assigns _Message.
    /// </summary>
    public class FedexfreightratesNotificationEventArgs : EventArgs
    {
        internal String Charset = null;

    public string Message
    {
      get    {
        return _Message;
      }
    }
    internal string _Message = null;

    public FedexfreightratesNotificationEventArgs() {}
    }
}
