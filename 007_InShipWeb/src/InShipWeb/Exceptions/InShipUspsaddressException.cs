using System;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace nsoftware.InShip {
	/// <summary>
	/// The exception that is thrown when an error occurs within the InShipUspsaddress component.
	/// </summary>
	[Serializable()]
	public class InShipUspsaddressException : InShipException {

		/// <summary>
		/// Initializes a new instance of the InShipUspsaddressException class.
		/// </summary>
		public InShipUspsaddressException() {}

		/// <summary>
		/// Initializes a new instance of the InShipUspsaddressException class with the specified error message.
		/// </summary>
		/// <param name="msg">A message that describes the error.</param>
		public InShipUspsaddressException(String msg) : base(msg) {}

		/// <summary>
		/// Initializes a new instance of the InShipUspsaddressException class with the specified error 
		/// message and a reference to the inner exception that is the cause of this exception. 
		/// </summary>
		/// <param name="msg">An error message.</param>
		/// <param name="e">The exception that is the cause of the 
		/// InShipUspsaddressException. </param>
		public InShipUspsaddressException(String msg, Exception e) : base(msg, e) {}

		/// <summary>
		/// Initializes a new instance of the InShipUspsaddressException class with serialized data.
		/// </summary>
		/// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
		protected InShipUspsaddressException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Sets the SerializationInfo with information about the exception.
		/// </summary>
		/// <param name="info">The SerializationInfo that holds the serialized object data.</param>
		/// <param name="context">The StreamingContext that contains contextual information.</param>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// The override adds no state of its own. It exists to carry the serialization
			// permission demand, and the base writes the exception data.
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// This wraps an engine failure so that callers see an InShip exception type. The
		/// Uspsaddress accessors and methods convert EngineException through this constructor.
		/// </summary>
		internal InShipUspsaddressException(MimeCore.EngineException e) : base(e) {}
	}
}
