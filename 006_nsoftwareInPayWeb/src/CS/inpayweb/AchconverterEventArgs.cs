/*
 * Event data carrying an error code and a description; the values sit in internal fields that only
 * this assembly can set, while callers get read-only properties.
 */
using System;
using System.ComponentModel;							// for EditorBrowsable

namespace nsoftware.InPay {
  public class CardvalidatorErrorEventArgs : EventArgs {

    #region Properties
    public int ErrorCode {
      get { return _ErrorCode; }
    } // ErrorCode
    internal int _ErrorCode = 0;
    

    public string Description {
      get { return _Description; }
    } // Description
    internal string _Description = null;
    

    #endregion // Properties

    /// <summary>
    /// Internal only, so handlers outside the assembly cannot see it.
    /// </summary>
    internal string Charset = null;
  }
}
