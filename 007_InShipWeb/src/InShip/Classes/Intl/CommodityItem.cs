/*
 * Holds one customs line item as plain fields. Text values sit in per-instance TextBuffer objects
 * that getters return through q() and setters change through SetText; integers and flags are
 * stored directly. The parameterless constructor fills country "US", unit weight "0.00", quantity
 * 1, unit "EA", unit value "1.00" and one unit. Every parameterized overload chains into the
 * ten-argument constructor, passing fixed values for what it omits. The get/set pairs do no
 * checking. Clone gives the copy new buffer objects, so editing the copy leaves the original
 * intact.
 */
using System;
namespace MimeCore{
	class CommodityItem:ICloneable{
		
		#region Private fields
		/// <summary>
		/// Both constructors set these integers explicitly. Dimensions, item and HS code counts,
		/// sequence number and priority start at zero there.
		/// </summary>
		int sortOrder;
		int itemCount;
		int numberOfUnits;
		int quantity;
		int hsCodeCount;
		int sequenceNumber;
		int priority;
		int dimensionLength;
		int dimensionWidth;
		int dimensionHeight;
		bool isDocument;
		bool isSignatureRequired;
		/// <summary>
		/// Each buffer is created once per instance by its initializer. Constructors and setters
		/// change it through SetText or Clear instead of replacing the object, which is why Clone
		/// has to swap in new buffers.
		/// </summary>
		TextBuffer description=new TextBuffer();
		TextBuffer commodityCode=new TextBuffer();
		TextBuffer supplementalCode=new TextBuffer();
		TextBuffer commodityName=new TextBuffer();
		TextBuffer hsTariffCode=new TextBuffer();
		TextBuffer countryOfOrigin=new TextBuffer();
		TextBuffer customsNotes=new TextBuffer();
		TextBuffer lineNotes=new TextBuffer();
		TextBuffer lineReference=new TextBuffer();
		TextBuffer provinceOfOrigin=new TextBuffer();
		TextBuffer packagingType=new TextBuffer();
		TextBuffer unitOfMeasure=new TextBuffer();
		TextBuffer commodityClass=new TextBuffer();
		TextBuffer sku=new TextBuffer();
		TextBuffer unitValue=new TextBuffer();
		TextBuffer customsDuty=new TextBuffer();
		TextBuffer importerReference=new TextBuffer();
		TextBuffer unitWeight=new TextBuffer();
		#endregion
		
		/// <summary>
		/// Fields not set here keep whatever a new TextBuffer holds: description, hsTariffCode,
		/// commodityClass, provinceOfOrigin, customsDuty and importerReference.
		/// </summary>
		public CommodityItem(){
			countryOfOrigin.SetText("US");
			unitWeight.SetText("0.00");
			quantity=1;
			unitOfMeasure.SetText("EA");
			unitValue.SetText("1.00");
			numberOfUnits=1;
			sortOrder=0;
			hsCodeCount=0;
			sequenceNumber=0;
			priority=0;
			isSignatureRequired=false;
			lineNotes.Clear();
			lineReference.Clear();
			dimensionHeight=0;
			dimensionLength=0;
			dimensionWidth=0;
			customsNotes.Clear();
			commodityCode.Clear();
			commodityName.Clear();
			supplementalCode.Clear();
			itemCount=0;
			isDocument=false;
			packagingType.Clear();
			sku.Clear();
		} // new CommodityItem
		
		/// <summary>
		/// Chains with empty HS tariff code and commodity class, quantity 1, unit "EA", unit value
		/// "1.00", one unit and sort order 0. The third argument is the unit weight, so
		/// ("Book","CA","0.50") gives unitWeight "0.50" and hsTariffCode "".
		/// </summary>
		public CommodityItem(string description,string countryOfOrigin,string unitWeight):this(description,countryOfOrigin,"","",unitWeight,1,"EA","1.00",1,0){
		} // new CommodityItem
		/// <summary>
		/// Chains with empty commodity class and unit weight "0.00". The caller supplies the tariff
		/// code, quantity, unit and unit value, while number of units defaults to 1 and sort order
		/// to 0.
		/// </summary>
		public CommodityItem(string description,string countryOfOrigin,string hsTariffCode,int quantity,string unitOfMeasure,string unitValue):this(description,countryOfOrigin,hsTariffCode,"","0.00",quantity,unitOfMeasure,unitValue,1,0){
		} // new CommodityItem
		/// <summary>
		/// Same defaults as the six-argument overload, but with a caller-given commodity class;
		/// unit weight is still "0.00".
		/// </summary>
		public CommodityItem(string description,string countryOfOrigin,string hsTariffCode,string commodityClass,int quantity,string unitOfMeasure,string unitValue):this(description,countryOfOrigin,hsTariffCode,commodityClass,"0.00",quantity,unitOfMeasure,unitValue,1,0){
		} // new CommodityItem
		public CommodityItem(string description,string countryOfOrigin,string hsTariffCode,string commodityClass,string unitWeight,int quantity,string unitOfMeasure,string unitValue):this(description,countryOfOrigin,hsTariffCode,commodityClass,unitWeight,quantity,unitOfMeasure,unitValue,1,0){
		} // new CommodityItem
		/// <summary>
		/// Only the sort order is defaulted here (0).
		/// </summary>
		public CommodityItem(string description,string countryOfOrigin,string hsTariffCode,string commodityClass,string unitWeight,int quantity,string unitOfMeasure,string unitValue,int numberOfUnits):this(description,countryOfOrigin,hsTariffCode,commodityClass,unitWeight,quantity,unitOfMeasure,unitValue,numberOfUnits,0){
		} // new CommodityItem
		/// <summary>
		/// Does the work for all parameterized overloads. It copies the ten arguments in, then
		/// resets the remaining fields except customsDuty and importerReference, so a new field
		/// needs a reset here as well as in the parameterless constructor.
		/// </summary>
		public CommodityItem(string description,string countryOfOrigin,string hsTariffCode,string commodityClass,string unitWeight,int quantity,string unitOfMeasure,string unitValue,int numberOfUnits,int sortOrder){
			this.description.SetText(description);
			this.countryOfOrigin.SetText(countryOfOrigin);
			this.hsTariffCode.SetText(hsTariffCode);
			this.commodityClass.SetText(commodityClass);
			this.unitWeight.SetText(unitWeight);
			this.quantity=quantity;
			this.unitOfMeasure.SetText(unitOfMeasure);
			this.unitValue.SetText(unitValue);
			this.numberOfUnits=numberOfUnits;
			this.sortOrder=sortOrder;
			
			hsCodeCount=0;
			sequenceNumber=0;
			priority=0;
			isSignatureRequired=false;
			lineNotes.Clear();
			lineReference.Clear();
			dimensionHeight=0;
			dimensionLength=0;
			dimensionWidth=0;
			customsNotes.Clear();
			commodityCode.Clear();
			commodityName.Clear();
			supplementalCode.Clear();
			itemCount=0;
			isDocument=false;
			packagingType.Clear();
			provinceOfOrigin.Clear();
			sku.Clear();
		} // new CommodityItem
		
		#region Public methods

		/// <summary>
		/// Each text getter returns its buffer's q() result, and none of the getters or setters
		/// below check their values.
		/// </summary>
		public string GetDescription(){
			return description.q();
		} // GetDescription
		public int GetSortOrder(){
			return sortOrder;
		} // GetSortOrder
		public string GetCommodityCode(){
			return commodityCode.q();
		} // GetCommodityCode
		public bool GetIsDocument(){
			return isDocument;
		} // GetIsDocument

		public string GetCommodityName(){
			return commodityName.q();
		} // GetCommodityName
		public string GetSupplementalCode(){
			return supplementalCode.q();
		} // GetSupplementalCode
		public int GetItemCount(){
			return itemCount;
		} // GetItemCount
		/// <summary>
		/// Returns the unit-weight buffer converted through TextBuffer.ToInt, which is the same
		/// buffer GetUnitWeight reads; no separate value is stored for it.
		/// </summary>
		public int GetUnitWeightPrecision(){
			return unitWeight.ToInt();
		} // GetUnitWeightPrecision

		public string GetHsTariffCode(){
			return hsTariffCode.q();
		} // GetHsTariffCode
		public string GetCountryOfOrigin(){
			return countryOfOrigin.q();
		} // GetCountryOfOrigin

		public bool GetIsSignatureRequired(){
			return isSignatureRequired;
		} // GetIsSignatureRequired
		public string GetLineNotes(){
			return lineNotes.q();
		} // GetLineNotes
		public string GetLineReference(){
			return lineReference.q();
		} // GetLineReference

		public int GetDimensionHeight(){
			return dimensionHeight;
		} // GetDimensionHeight
		public int GetDimensionLength(){
			return dimensionLength;
		} // GetDimensionLength
		public int GetDimensionWidth(){
			return dimensionWidth;
		} // GetDimensionWidth

		public string GetCustomsNotes(){
			return customsNotes.q();
		} // GetCustomsNotes
		public int GetNumberOfUnits(){
			return numberOfUnits;
		} // GetNumberOfUnits

		public string GetPackagingType(){
			return packagingType.q();
		} // GetPackagingType
		public int GetQuantity(){
			return quantity;
		} // GetQuantity
		public string GetUnitOfMeasure(){
			return unitOfMeasure.q();
		} // GetUnitOfMeasure
		public string GetCommodityClass(){
			return commodityClass.q();
		} // GetCommodityClass
		public string GetUnitValue(){
			return unitValue.q();
		} // GetUnitValue
		public string GetCustomsDuty(){
			return customsDuty.q();
		} // GetCustomsDuty
		public string GetUnitWeight(){
			return unitWeight.q();
		} // GetUnitWeight
		public int GetHsCodeCount(){
			return hsCodeCount;
		} // GetHsCodeCount
		public int GetSequenceNumber(){
			return sequenceNumber;
		} // GetSequenceNumber
		public int GetPriority(){
			return priority;
		} // GetPriority
		public string GetImporterReference(){
			return importerReference.q();
		} // GetImporterReference
		public string GetProvinceOfOrigin(){
			return provinceOfOrigin.q();
		} // GetProvinceOfOrigin
		public string GetSku(){
			return sku.q();
		} // GetSku

		/// <summary>
		/// Text setters change the existing buffer through SetText, so a clone made earlier keeps
		/// its own text.
		/// </summary>
		public void SetDescription(string value){
			description.SetText(value);
		} // SetDescription

		public void SetSortOrder(int value){
			sortOrder=value;
		} // SetSortOrder

		public void SetCommodityCode(string value){
			commodityCode.SetText(value);
		} // SetCommodityCode

		public void SetIsDocument(bool value){
			isDocument=value;
		} // SetIsDocument

		public void SetCommodityName(string value){
			commodityName.SetText(value);
		} // SetCommodityName

		public void SetSupplementalCode(string value){
			supplementalCode.SetText(value);
		} // SetSupplementalCode

		public void SetItemCount(int value){
			itemCount=value;
		} // SetItemCount

		public void SetHsTariffCode(string value){
			hsTariffCode.SetText(value);
		} // SetHsTariffCode

		public void SetCountryOfOrigin(string value){
			countryOfOrigin.SetText(value);
		} // SetCountryOfOrigin

		public void SetIsSignatureRequired(bool value){
			isSignatureRequired=value;
		} // SetIsSignatureRequired

		public void SetLineNotes(string value){
			lineNotes.SetText(value);
		} // SetLineNotes

		public void SetLineReference(string value){
			lineReference.SetText(value);
		} // SetLineReference

		public void SetDimensionHeight(int value){
			dimensionHeight=value;
		} // SetDimensionHeight

		public void SetDimensionLength(int value){
			dimensionLength=value;
		} // SetDimensionLength

		public void SetDimensionWidth(int value){
			dimensionWidth=value;
		} // SetDimensionWidth

		public void SetCustomsNotes(string value){
			customsNotes.SetText(value);
		} // SetCustomsNotes

		public void SetNumberOfUnits(int value){
			numberOfUnits=value;
		} // SetNumberOfUnits

		public void SetPackagingType(string value){
			packagingType.SetText(value);
		} // SetPackagingType

		public void SetQuantity(int value){
			quantity=value;
		} // SetQuantity

		public void SetUnitOfMeasure(string value){
			unitOfMeasure.SetText(value);
		} // SetUnitOfMeasure

		public void SetCommodityClass(string value){
			commodityClass.SetText(value);
		} // SetCommodityClass

		public void SetUnitValue(string value){
			unitValue.SetText(value);
		} // SetUnitValue

		public void SetCustomsDuty(string value){
			customsDuty.SetText(value);
		} // SetCustomsDuty

		public void SetUnitWeight(string value){
			unitWeight.SetText(value);
		} // SetUnitWeight

		public void SetHsCodeCount(int value){
			hsCodeCount=value;
		} // SetHsCodeCount

		public void SetSequenceNumber(int value){
			sequenceNumber=value;
		} // SetSequenceNumber

		public void SetPriority(int value){
			priority=value;
		} // SetPriority

		public void SetImporterReference(string value){
			importerReference.SetText(value);
		} // SetImporterReference

		public void SetProvinceOfOrigin(string value){
			provinceOfOrigin.SetText(value);
		} // SetProvinceOfOrigin

		public void SetSku(string value){
			sku.SetText(value);
		} // SetSku

		/// <summary>
		/// MemberwiseClone copies the integers and flags, but it would leave both objects sharing
		/// every TextBuffer. Each buffer is therefore replaced with a new one built from the
		/// current q() result. A text field added to the class needs a line here too, or the clone
		/// and the original will share it.
		/// </summary>
		public object Clone(){
			CommodityItem copy=(CommodityItem)MemberwiseClone();
			copy.description=new TextBuffer(description.q());
			copy.commodityCode=new TextBuffer(commodityCode.q());
			copy.supplementalCode=new TextBuffer(supplementalCode.q());
			copy.commodityName=new TextBuffer(commodityName.q());
			copy.hsTariffCode=new TextBuffer(hsTariffCode.q());
			copy.countryOfOrigin=new TextBuffer(countryOfOrigin.q());
			copy.customsNotes=new TextBuffer(customsNotes.q());
			copy.lineNotes=new TextBuffer(lineNotes.q());
			copy.lineReference=new TextBuffer(lineReference.q());
			copy.provinceOfOrigin=new TextBuffer(provinceOfOrigin.q());
			copy.packagingType=new TextBuffer(packagingType.q());
			copy.unitOfMeasure=new TextBuffer(unitOfMeasure.q());
			copy.commodityClass=new TextBuffer(commodityClass.q());
			copy.sku=new TextBuffer(sku.q());
			copy.unitValue=new TextBuffer(unitValue.q());
			copy.customsDuty=new TextBuffer(customsDuty.q());
			copy.importerReference=new TextBuffer(importerReference.q());
			copy.unitWeight=new TextBuffer(unitWeight.q());
			return copy;
		} // Clone

		#endregion
	}
}
