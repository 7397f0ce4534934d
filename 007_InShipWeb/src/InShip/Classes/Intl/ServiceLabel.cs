/*
 * Holds a code, a name and a description as text, set and read through plain accessors.
 */
using System;
namespace MimeCore{
	sealed class ServiceLabel:ICloneable {
		public ServiceLabel(){
		} // new ServiceLabel
		
		#region Private fields
		TextBuffer code=new TextBuffer();
		TextBuffer name=new TextBuffer();
		TextBuffer description=new TextBuffer();
		#endregion
		#region Public methods

		public string GetCode(){
			return code.q();
		} // GetCode
		public string GetName(){
			return name.q();
		} // GetName
		public string GetDescription(){
			return description.q();
		} // GetDescription

		public void SetCode(string value){
			code.SetText(value);
		} // SetCode

		public void SetName(string value){
			name.SetText(value);
		} // SetName

		public void SetDescription(string value){
			description.SetText(value);
		} // SetDescription

		/// <summary>
		/// MemberwiseClone is shallow: the copy shares the original's three TextBuffer objects, so
		/// text set through one is seen through the other.
		/// </summary>
		public object Clone(){
			return MemberwiseClone();
		} // Clone

		#endregion
	}
}
