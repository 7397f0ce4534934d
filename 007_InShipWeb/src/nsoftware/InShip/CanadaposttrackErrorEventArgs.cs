/*
 * Carries the code and text of an engine error to OnError subscribers; the Fire methods fill the
 * internal fields.
 */
namespace nsoftware.InShip  { 
	using System;

	public class CanadaposttrackErrorEventArgs : System.EventArgs { 
		public int ErrorCode { get { return _ErrorCode; } }
		public string Description { get { return _Description; } }

		internal string Charset = null;
		internal int _ErrorCode = 0;
		internal string _Description = null;
	}  
}
