using System;
namespace MimeCore{
	class RateQuote:ICloneable{
		public RateQuote(){
			baseRate.A("0.00");
			surcharge.A("0.00");
			weight=0;
			pieces=0;
		} // new RateQuote
		
		#region Private fields
		TextBuffer serviceName=new TextBuffer();
		TextBuffer description=new TextBuffer();
		TextBuffer baseRate=new TextBuffer();
		TextBuffer surcharge=new TextBuffer();
		TextBuffer currency=new TextBuffer();
		int weight;
		int pieces;
		#endregion
		#region Public methods

		public RateQuote(string serviceName,string baseRate,string surcharge,int weight,string currency,int pieces){
			this.serviceName.A(serviceName);
			this.baseRate.A(baseRate);
			this.surcharge.A(surcharge);
			this.weight=weight;
			this.currency.A(currency);
			this.pieces=pieces;
		} // new RateQuote
		
		public string GetServiceName(){
			return serviceName.q();
		} // GetServiceName
		public string GetDescription(){
			return description.q();
		} // GetDescription
		public string GetBaseRate(){
			return baseRate.q();
		} // GetBaseRate
		public string GetSurcharge(){
			return surcharge.q();
		} // GetSurcharge
		public string GetCurrency(){
			return currency.q();
		} // GetCurrency
		public int GetWeight(){
			return weight;
		} // GetWeight
		public int GetPieces(){
			return pieces;
		} // GetPieces

		public void SetServiceName(string value){
			serviceName.A(value);
		} // SetServiceName

		public void SetDescription(string value){
			description.A(value);
		} // SetDescription

		public void SetBaseRate(string value){
			baseRate.A(value);
		} // SetBaseRate

		public void SetSurcharge(string value){
			surcharge.A(value);
		} // SetSurcharge

		public void SetCurrency(string value){
			currency.A(value);
		} // SetCurrency

		public void SetWeight(int value){
			weight=value;
		} // SetWeight

		public void SetPieces(int value){
			pieces=value;
		} // SetPieces

		public void Reset(){
			serviceName.y();
			description.y();
			baseRate.A("0.00");
			surcharge.A("0.00");
			currency.y();
			weight=0;
			pieces=0;
		} // Reset

		public object Clone(){
			RateQuote copy=new RateQuote(serviceName.q(),baseRate.q(),surcharge.q(),weight,currency.q(),pieces);
			copy.description.A(description.q());
			return copy;
		} // Clone

		#endregion
	}
}
