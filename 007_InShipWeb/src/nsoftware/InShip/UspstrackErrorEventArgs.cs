/*
 * Event data for OnError. The control sets the error code and description through internal fields,
 * and handlers can only read them.
 */
namespace nsoftware.InShip {
using System;
using MimeCore;
public class UspstrackErrorEventArgs : EventArgs {
  internal string Charset = null;
  public int ErrorCode {
    get { return _ErrorCode; }
  }
  internal int _ErrorCode = 0;
  public string Description {
    get { return _Description; }
  }
  internal string _Description = null;
}
}
