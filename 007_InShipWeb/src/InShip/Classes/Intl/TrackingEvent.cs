/*
 * Holds the text fields of one tracking event. The constructor calls Reset, which clears all of
 * them. Only six fields have setters; signatoryName, remarks and code have getters alone, so they
 * keep what Reset left. Clone is shallow, so a clone shares its buffers with the original.
 */
using System;
namespace MimeCore{
	class TrackingEvent:ICloneable {
		public TrackingEvent(){
			Reset();
		}

		#region Private fields
		TextBuffer site=new TextBuffer();
		TextBuffer date=new TextBuffer();
		TextBuffer description=new TextBuffer();
		TextBuffer location=new TextBuffer();
		TextBuffer signatoryName=new TextBuffer();
		TextBuffer remarks=new TextBuffer();
		TextBuffer province=new TextBuffer();
		TextBuffer time=new TextBuffer();
		TextBuffer code=new TextBuffer();
		#endregion
		#region Public methods

		public string GetSite(){
			return site.q();
		} // GetSite
		public string GetDate(){
			return date.q();
		} // GetDate
		public string GetDescription(){
			return description.q();
		} // GetDescription
		public string GetLocation(){
			return location.q();
		} // GetLocation
		public string GetSignatoryName(){
			return signatoryName.q();
		} // GetSignatoryName
		public string GetRemarks(){
			return remarks.q();
		} // GetRemarks
		public string GetProvince(){
			return province.q();
		} // GetProvince
		public string GetTime(){
			return time.q();
		} // GetTime
		public string GetCode(){
			return code.q();
		} // GetCode

		public void SetSite(string value){
			site.SetText(value);
		} // SetSite
		
		public void SetDate(string value){
			date.SetText(value);
		} // SetDate
		
		public void SetDescription(string value){
			description.SetText(value);
		} // SetDescription
		
		public void SetLocation(string value){
			location.SetText(value);
		} // SetLocation

		public void SetProvince(string value){
			province.SetText(value);
		} // SetProvince

		public void SetTime(string value){
			time.SetText(value);
		} // SetTime

		/// <summary>
		/// Clears all nine buffers; a new field needs a line here, since the constructor relies on
		/// Reset for initial state.
		/// </summary>
		public void Reset(){
			site.Clear();
			date.Clear();
			description.Clear();
			location.Clear();
			signatoryName.Clear();
			remarks.Clear();
			province.Clear();
			time.Clear();
			code.Clear();
		} // Reset

		
		/// <summary>
		/// MemberwiseClone copies the buffer references, not the buffers, so setting text on the
		/// clone also changes the original.
		/// </summary>
		public object Clone(){
			return MemberwiseClone();
		} // Clone
		
		#endregion
	}
}
