/*
 * Defines the card validator's exception type, which derives from InPayException and forwards each
 * constructor to it, including the serialization pair and an internal constructor that wraps an
 * EngineException.
 */
using System;
using System.ComponentModel;							// for EditorBrowsable

namespace nsoftware.InPay {
  /// <summary>
  /// Exception class for Cardvalidator.
  /// </summary>
  [Serializable]
  public class InPayCardvalidatorException : InPayException {
    public InPayCardvalidatorException() : base() { }
    public InPayCardvalidatorException(string msg) : base(msg) { }
    public InPayCardvalidatorException(string msg, Exception e) : base(msg, e) { }

    /// <summary>
    /// Adds no fields, so the base class stores and restores all serialized state.
    /// </summary>
    protected InPayCardvalidatorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context) { }
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
      base.GetObjectData(info, context);
    }
    /// <summary>
    /// Internal, so only this assembly converts engine errors into this type.
    /// </summary>
    internal InPayCardvalidatorException(PaymentGateway.EngineException e) : base(e) { }
  }
}
