namespace nsoftware.InShip {
	using System;
	using Microsoft.Win32;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using System.Security;
	

	/// <summary>
	/// Represents an InShipCanadaposttrack exception.
	/// </summary>
	/// <remarks>
	/// An exception of this type is thrown whenever any of the methods in the InShipCanadaposttrack Control return an error.
	/// </remarks>
	[Serializable]
	public class InShipCanadaposttrackException : InShipException {
		#region Constructors
		public InShipCanadaposttrackException() : base() {
		}

		public InShipCanadaposttrackException(string msg) : base(msg) {
		}

		public InShipCanadaposttrackException(string msg, Exception e) : base(msg, e) {
		}

		/// <summary>
		/// Needed so a [Serializable] exception can be rebuilt on deserialization.
		/// </summary>
		protected InShipCanadaposttrackException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
		
		/// <summary>
		/// Adds only the serialization permission demand; the data written is the base class's.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}
	
		/// <summary>
		/// Used by the component to wrap engine errors. The public constructors follow the standard
		/// exception pattern.
		/// </summary>
		internal InShipCanadaposttrackException(MimeCore.EngineException e) : base(e) {
		}

		#endregion
	}
}
