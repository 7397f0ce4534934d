namespace nsoftware.InShip {
	/// <summary>
	///   The arguments for the Uspsmgr.OnError event.
	/// </summary>
	public class UspsmgrErrorEventArgs : System.EventArgs {
		/// <summary>
		///   <para>The error code that represents the nature of the error being reported.</para>
		/// </summary>
		public int ErrorCode {
			get { return this._ErrorCode; }
		}
		
		/// <summary>
		///   <para>A description of the error that occurred.</para>
		/// </summary>
		public string Description {
			get { return this._Description; }
		}
		
		
		/// <summary>
		/// Only this assembly can fill these fields. Handlers can read ErrorCode and Description
		/// but cannot change them.
		/// </summary>
		internal string Charset = null;
		internal int _ErrorCode = 0;
		internal string _Description = null;
	}
}
