namespace nsoftware.InShip {
	/// <summary>
	/// (Synchronous) Sent upon a successful request (if the server returns any information).
	/// </summary>
	public class UspsmgrNotificationEventArgs : System.EventArgs {
		/// <summary>
		/// The notification message sent back by the server.
		/// </summary>
		public string Message {
			get { return this._Message; }
		}
		

		
		/// <summary>
		/// Only this assembly can fill these fields. Handlers see Message read-only.
		/// </summary>
		internal string Charset = null;
		internal string _Message = null;
	}
}
