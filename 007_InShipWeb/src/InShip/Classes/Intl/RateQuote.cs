/*
 * Holds one rate result: service name, description, base rate, surcharge and currency as text,
 * plus an integer weight and piece count. The parameterless constructor and Reset both give base
 * rate and surcharge the text "0.00" and zero counts. Clone goes through the six-argument
 * constructor and then copies the description, which that constructor does not take.
 */
using System;
namespace MimeCore{
	class RateQuote:ICloneable{
		public RateQuote(){
			baseRate.SetText("0.00");
			surcharge.SetText("0.00");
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

		/// <summary>
		/// Sets everything except description, which stays as the new buffer left it.
		/// </summary>
		public RateQuote(string serviceName,string baseRate,string surcharge,int weight,string currency,int pieces){
			this.serviceName.SetText(serviceName);
			this.baseRate.SetText(baseRate);
			this.surcharge.SetText(surcharge);
			this.weight=weight;
			this.currency.SetText(currency);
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
			serviceName.SetText(value);
		} // SetServiceName

		public void SetDescription(string value){
			description.SetText(value);
		} // SetDescription

		public void SetBaseRate(string value){
			baseRate.SetText(value);
		} // SetBaseRate

		public void SetSurcharge(string value){
			surcharge.SetText(value);
		} // SetSurcharge

		public void SetCurrency(string value){
			currency.SetText(value);
		} // SetCurrency

		public void SetWeight(int value){
			weight=value;
		} // SetWeight

		public void SetPieces(int value){
			pieces=value;
		} // SetPieces

		/// <summary>
		/// Base rate and surcharge go back to "0.00", matching the parameterless constructor,
		/// instead of being cleared like the other text fields.
		/// </summary>
		public void Reset(){
			serviceName.Clear();
			description.Clear();
			baseRate.SetText("0.00");
			surcharge.SetText("0.00");
			currency.Clear();
			weight=0;
			pieces=0;
		} // Reset

		/// <summary>
		/// The constructor has no description parameter, so the description is copied on its own
		/// line; without that line the clone would lose it.
		/// </summary>
		public object Clone(){
			RateQuote copy=new RateQuote(serviceName.q(),baseRate.q(),surcharge.q(),weight,currency.q(),pieces);
			copy.description.SetText(description.q());
			return copy;
		} // Clone

		#endregion
	}
}
