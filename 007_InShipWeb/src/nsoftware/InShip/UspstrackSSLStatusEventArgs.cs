/*
 * Event data for OnSSLStatus, carrying one progress message as a read-only string.
 */
namespace nsoftware.InShip {
using System;
using MimeCore;
public class UspstrackSSLStatusEventArgs : EventArgs {
  internal string Charset = null;
  public string Message {
    get { return _Message; }
  }
  internal string _Message = null;
}
}
