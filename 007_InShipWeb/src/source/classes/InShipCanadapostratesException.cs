/*
 * Exception type for the Canadapostrates classes that adds nothing to InShipException: every
 * constructor forwards to the base. The internal constructor wraps an engine exception, and the
 * protected one with GetObjectData keeps the type serializable.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
namespace nsoftware.InShip{
	[Serializable]
	public class InShipCanadapostratesException : InShipException {
		public InShipCanadapostratesException() : base() { }
		public InShipCanadapostratesException(string msg) : base(msg) { }
		public InShipCanadapostratesException(string msg, Exception e) : base(msg, e) { }
		protected InShipCanadapostratesException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		/// <summary>
		/// Callers need serialization-formatter permission before the base data is written.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) { base.GetObjectData(info, context); }
		internal InShipCanadapostratesException(MimeCore.EngineException e) : base(e) { }
	}
}
