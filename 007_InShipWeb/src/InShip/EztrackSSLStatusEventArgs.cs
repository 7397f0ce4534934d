/*
 * Event data carrying one SSL status message, set internally and read-only to handlers.
 */
namespace nsoftware.InShip {
	using System;
	using System.Security.Permissions;

	public class EztrackSSLStatusEventArgs : EventArgs {
		internal string Charset = null;

		public string Message {
			get {
				return _Message;
			}
		}
		internal string _Message = null;

		public EztrackSSLStatusEventArgs() {}
	}

}
