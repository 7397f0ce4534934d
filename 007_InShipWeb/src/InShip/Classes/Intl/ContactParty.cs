/*
 * Holds a name, phone, address, city and an integer quantity for one party, with the text kept in
 * TextBuffer objects. The parameterized overloads chain into the five-argument constructor,
 * filling empty text and zero quantity for what they omit. Reset clears every field, and Clone
 * rebuilds a new object through the same constructor.
 */
using System;
namespace MimeCore{
	class ContactParty:ICloneable{

		public ContactParty(){
			quantity=0;
		} // new ContactParty
		
		#region Private fields
		TextBuffer name=new TextBuffer();
		TextBuffer phone=new TextBuffer();
		int quantity=0;
		TextBuffer address=new TextBuffer();
		TextBuffer city=new TextBuffer();
		#endregion
		#region Public methods

		/// <summary>
		/// Chains with empty city, quantity 0 and empty phone.
		/// </summary>
		public ContactParty(string name,string address):this(name,address,"",0,""){
		} // new ContactParty
		public ContactParty(string name,string address,string city,string phone):this(name,address,city,0,phone){
		} // new ContactParty
		/// <summary>
		/// The third argument is an int, so overload resolution picks this one over the four-string
		/// overload when a quantity is passed; the city stays empty.
		/// </summary>
		public ContactParty(string name,string address,int quantity,string phone):this(name,address,"",quantity,phone){
		} // new ContactParty
		public ContactParty(string name,string address,string city,int quantity,string phone){
			this.name.SetText(name);
			this.phone.SetText(phone);
			this.quantity=quantity;
			this.address.SetText(address);
			this.city.SetText(city);
		} // new ContactParty
		
		public string GetName(){
			return name.q();
		} // GetName
		public string GetPhone(){
			return phone.q();
		} // GetPhone
		public int GetQuantity(){
			return quantity;
		} // GetQuantity

		public string GetAddress(){
			return address.q();
		} // GetAddress
		public string GetCity(){
			return city.q();
		} // GetCity

		public void SetName(string value){
			name.SetText(value);
		} // SetName
		
		public void SetPhone(string value){
			phone.SetText(value);
		} // SetPhone
		
		public void SetQuantity(int value){
			quantity=value;
		} // SetQuantity
		
		public void SetAddress(string value){
			address.SetText(value);
		} // SetAddress
		
		public void SetCity(string value){
			city.SetText(value);
		} // SetCity

		public void Reset(){
			name.Clear();
			phone.Clear();
			quantity=0;
			address.Clear();
			city.Clear();
		} // Reset

		/// <summary>
		/// Builds the copy from the getters, so the copy gets its own buffers carrying the same
		/// text.
		/// </summary>
		public object Clone(){
			return new ContactParty(GetName(),GetAddress(),GetCity(),GetQuantity(),GetPhone());
		} // Clone

		#endregion
	}
}
