using System;
using nsoftware.InShip;

// *** Event class for Fedexfreightrates.SSLStatus ***
namespace nsoftware.InShip {
public class FedexfreightratesSSLStatusEventArgs : EventArgs {

	/**
	* The text of the message from the security layer.
	*/
	public string Message {
		get { return _Message; }
	}
	internal string Charset = null;
	/// <summary>
	/// Filled within the assembly; handlers can only read the message.
	/// </summary>
	internal string _Message = null;

}

}
