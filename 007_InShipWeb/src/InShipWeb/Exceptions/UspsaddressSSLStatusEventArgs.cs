namespace nsoftware.InShip {
	/// <summary>
	/// Information about the secure connection progress.
	/// </summary>
	public class UspsaddressSSLStatusEventArgs : System.EventArgs {
		/// <summary>
		/// The status message.
		/// </summary>
		public string Message {
			get { return this._Message; }
		}
		

		
		/// <summary>
		/// This is filled from the engine charset when the event fires.
		/// </summary>
		internal string Charset = null;
		internal string _Message = null;
	}
}
