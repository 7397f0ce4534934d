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

		public ContactParty(string name,string address):this(name,address,"",0,""){
		} // new ContactParty
		public ContactParty(string name,string address,string city,string phone):this(name,address,city,0,phone){
		} // new ContactParty
		public ContactParty(string name,string address,int quantity,string phone):this(name,address,"",quantity,phone){
		} // new ContactParty
		public ContactParty(string name,string address,string city,int quantity,string phone){
			this.name.A(name);
			this.phone.A(phone);
			this.quantity=quantity;
			this.address.A(address);
			this.city.A(city);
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
			name.A(value);
		} // SetName
		
		public void SetPhone(string value){
			phone.A(value);
		} // SetPhone
		
		public void SetQuantity(int value){
			quantity=value;
		} // SetQuantity
		
		public void SetAddress(string value){
			address.A(value);
		} // SetAddress
		
		public void SetCity(string value){
			city.A(value);
		} // SetCity

		public void Reset(){
			name.y();
			phone.y();
			quantity=0;
			address.y();
			city.y();
		} // Reset

		public object Clone(){
			return new ContactParty(GetName(),GetAddress(),GetCity(),GetQuantity(),GetPhone());
		} // Clone

		#endregion
	}
}
