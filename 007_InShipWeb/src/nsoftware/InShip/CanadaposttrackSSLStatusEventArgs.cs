/*
 * Carries an SSL progress message to OnSSLStatus subscribers; FireSSLStatus fills it.
 */
namespace nsoftware.InShip  { 
	using System;

	public class CanadaposttrackSSLStatusEventArgs : System.EventArgs { 
		public string Message { get { return _Message; } }

		internal string Charset = null;
		internal string _Message = null;
	}  
}
