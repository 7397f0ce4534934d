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
			site.A(value);
		} // SetSite
		
		public void SetDate(string value){
			date.A(value);
		} // SetDate
		
		public void SetDescription(string value){
			description.A(value);
		} // SetDescription
		
		public void SetLocation(string value){
			location.A(value);
		} // SetLocation

		public void SetProvince(string value){
			province.A(value);
		} // SetProvince

		public void SetTime(string value){
			time.A(value);
		} // SetTime

		public void Reset(){
			site.y();
			date.y();
			description.y();
			location.y();
			signatoryName.y();
			remarks.y();
			province.y();
			time.y();
			code.y();
		} // Reset

		
		public object Clone(){
			return MemberwiseClone();
		} // Clone
		
		#endregion
	}
}
