/*
 * Holds Level 2 purchase data: six text fields, a tax-exempt code limited to 0..2, and a set of
 * named special fields. The special fields live in pairs, a BundleList of NamedValue. specialNames
 * and specialValues are parallel lists rebuilt from pairs by LoadSpecialFields, which
 * AddSpecialField and WriteXml call so the index-based getters see current data. WriteXml and
 * ParseXml convert to and from a <Level2Aggregate> element. FireError forwards to the owner only
 * when the owner implements ILevel2Component.
 */
using System;

namespace PaymentGateway {
	internal sealed class Level2Data : ITimeoutSettings {
		private ILevel2Component owner;
		internal int taxExempt;
		internal TextBuilder dutyAmount = new TextBuilder();
		internal TextBuilder freightAmount = new TextBuilder();
		internal TextBuilder poNumber = new TextBuilder();
		internal TextBuilder shipFromZip = new TextBuilder();
		internal TextBuilder shipToZip = new TextBuilder();
		internal TextBuilder taxAmount = new TextBuilder();
		/// <summary>
		/// Parallel lists: the name at index i belongs with the value at index i. Both are derived
		/// from pairs and overwritten by LoadSpecialFields.
		/// </summary>
		internal CsvBuilder specialNames = new CsvBuilder();
		internal CsvBuilder specialValues = new CsvBuilder();
		/// <summary>
		/// Source of truth for the special fields. AddSpecialField replaces an entry whose name
		/// matches instead of adding a duplicate.
		/// </summary>
		protected internal BundleList pairs = new BundleList();
		internal FieldFormatter xmlWriter = new FieldFormatter();
		public Level2Data(object owner, object context) : base(context) {
			if (owner is ILevel2Component) {
				this.owner = (ILevel2Component)owner;
			}
		}

		public override void FireError(int code, string description) {
			if (this.owner != null)
				this.owner.FireError(code, description);
		}

		public string GetDutyAmount() {
			return dutyAmount.q();
		}

		public string GetFreightAmount() {
			return this.freightAmount.q();
		}

		public int GetTaxExempt() {
			return taxExempt;
		}

		public string GetPONumber() {
			return this.poNumber.q();
		}

		public string GetShipFromZip() {
			return this.shipFromZip.q();
		}

		public string GetShipToZip() {
			return this.shipToZip.q();
		}

		public string GetTaxAmount() {
			return this.taxAmount.q();
		}

		public int GetSpecialFieldCount() {
			return specialNames.Count();
		}

		public string GetSpecialFieldName(int index) {
			return specialNames.Get(index);
		}

		public string GetSpecialFieldValue(int index) {
			return specialValues.Get(index);
		}

		/// <summary>
		/// Walks the names in order and returns the value at the first index where base.e gives 0.
		/// With no match, or with no special fields, it returns the empty string.
		/// </summary>
		public string FindSpecialFieldValue(string name) {
			int index = 0;
			while (index < specialNames.Count()) {
				if (base.e(specialNames.Get(index), name) == 0) {
					return specialValues.Get(index);
				}
				index++;
			}
			return "";
		}

		public BundleList GetSpecialFields() {
			return pairs;
		}

		public int SetDutyAmount(string value) {
			return dutyAmount.Set(value);
		}

		public int SetFreightAmount(string value) {
			return this.freightAmount.Set(value);
		}

		public int SetTaxExempt(int value) {
			// Only 0, 1 and 2 are stored. Values such as 3 or -1 throw EngineException 503 and
			// leave the old value in place.
			if (!((value >= 0) && (value < 3))) {
				throw new EngineException(503, "Invalid TaxExempt value (Please see help file for valid values).");
			}
			taxExempt = value;
			return 0;
		}

		public int SetPONumber(string value) {
			return this.poNumber.Set(value);
		}

		public int SetShipFromZip(string value) {
			return this.shipFromZip.Set(value);
		}

		public int SetShipToZip(string value) {
			return this.shipToZip.Set(value);
		}

		public int SetTaxAmount(string value) {
			return this.taxAmount.Set(value);
		}

		public int Reset() {
			int result = 0;
			dutyAmount.X();
			this.freightAmount.X();
			this.poNumber.X();
			this.SetTaxExempt(0);
			this.shipFromZip.X();
			this.shipToZip.X();
			this.taxAmount.X();
			specialNames.Clear();
			specialValues.Clear();
			pairs.Clear();
			return result;
		}

		public int AddSpecialField(string name, string value) {
			int result = 0;
			if (pairs == null) {
				pairs = new BundleList();
			}
			// The probe carries an empty value because NamedValue.Equals compares names only.
			// Example: with pairs [A=1], AddSpecialField("A","2") replaces index 0 to give [A=2],
			// and then AddSpecialField("B","3") appends to give [A=2, B=3].
			int index = pairs.IndexOf(new NamedValue(name, ""));
			if (index >= 0) {
				pairs.Replace(new NamedValue(name, value), index);
			} else {
				pairs.Add(new NamedValue(name, value));
			}
			// Rebuilds the name and value lists right away, so GetSpecialFieldName and
			// GetSpecialFieldValue see the change.
			this.LoadSpecialFields(pairs);
			return result;
		}

		public string ToXml() {
			TextBuilder buffer = new TextBuilder();
			this.WriteXml(buffer);
			return buffer.q();
		}

		public int WriteXml(TextBuilder output) {
			int result = 0;
			xmlWriter.SetAppendNewLine(false);
			// Reloads the lists from pairs before writing, so entries added straight to the list
			// returned by GetSpecialFields are included.
			this.LoadSpecialFields(pairs);
			output.e("<Level2Aggregate>");
			xmlWriter.AppendElement(output, "DutyAmount", this.GetDutyAmount());
			xmlWriter.AppendElement(output, "FreightAmount", this.GetFreightAmount());
			xmlWriter.AppendIntElement(output, "TaxExempt", this.GetTaxExempt());
			xmlWriter.AppendElement(output, "PONumber", this.GetPONumber());
			xmlWriter.AppendElement(output, "ShipFromZip", this.GetShipFromZip());
			xmlWriter.AppendElement(output, "ShipToZip", this.GetShipToZip());
			xmlWriter.AppendElement(output, "TaxAmount", this.GetTaxAmount());
			// The SpecialFields wrapper is written only when at least one special field exists,
			// and each field becomes an element named after it.
			if (specialNames.Count() > 0) {
				output.e("<SpecialFields>");
				int index = 0;
				while (index < specialNames.Count()) {
					xmlWriter.AppendElement(output, specialNames.Get(index), specialValues.Get(index));
					index++;
				}
				output.e("</SpecialFields>");
			}
			output.e("</Level2Aggregate>");
			return result;
		}

		public int ParseXml(string xml) {
			int result = 0;
			XmlDocument reader = new XmlDocument(this, new object());
			reader.SetBuildDom(true);
			reader.Parse(xml);
			PropertyReader properties = new PropertyReader();
			// Old special fields are dropped before the new ones are read, so parsing replaces
			// them rather than merging.
			specialNames.Clear();
			specialValues.Clear();
			pairs.Clear();
			this.SetDutyAmount(properties.ReadStringProperty(reader, "/Level2Aggregate/DutyAmount"));
			this.SetFreightAmount(properties.ReadStringProperty(reader, "/Level2Aggregate/FreightAmount"));
			// An out-of-range TaxExempt in the XML makes SetTaxExempt throw 503. Fields set on the
			// lines above keep their new values.
			this.SetTaxExempt(this.de(properties.ReadStringProperty(reader, "/Level2Aggregate/TaxExempt")));
			this.SetPONumber(properties.ReadStringProperty(reader, "/Level2Aggregate/PONumber"));
			this.SetShipFromZip(properties.ReadStringProperty(reader, "/Level2Aggregate/ShipFromZip"));
			this.SetShipToZip(properties.ReadStringProperty(reader, "/Level2Aggregate/ShipToZip"));
			this.SetTaxAmount(properties.ReadStringProperty(reader, "/Level2Aggregate/TaxAmount"));
			if (reader.HasPath("/Level2Aggregate/SpecialFields")) {
				reader.SelectPath("/Level2Aggregate/SpecialFields/");
				int count = reader.ChildCount();
				TextBuilder path = new TextBuilder();
				// Child paths are 1-based. With two children, the loop selects
				// /Level2Aggregate/SpecialFields/[1] and then [2], adding each element's name and
				// text.
				int index = 1;
				while (index <= count) {
					path.Set("/Level2Aggregate/SpecialFields/[");
					path.AppendNumber(index);
					path.e("]");
					reader.SelectPath(path.q());
					this.AddSpecialField(reader.ElementName(), reader.GetText());
					index++;
				}
			}
			return result;
		}

		/// <summary>
		/// Clears both lists, then appends each pair's name and value in list order, so index i in
		/// either list comes from entry i of source.
		/// </summary>
		private void LoadSpecialFields(BundleList source) {
			specialNames.Clear();
			specialValues.Clear();
			for (int index = 0; index < source.Count(); index++) {
				NamedValue item = (NamedValue)source.Get(index);
				specialNames.dp(item.GetName());
				specialValues.dp(item.GetValue());
			}
		}
	
		// Level 2 fields as the card builders read them (gateway table order: PO number, tax, tax exempt, ship-from zip, ship-to zip, duty, freight) and the special fields by index
		public string hf() { return GetPONumber(); } public string hW() { return GetTaxAmount(); } public int hv() { return GetTaxExempt(); } public int GetTaxStatus() { return GetTaxExempt(); }
		public string ht() { return GetShipFromZip(); } public string he() { return GetShipToZip(); } public string hC() { return GetDutyAmount(); } public string hu() { return GetFreightAmount(); }
		public int hy() { return GetSpecialFieldCount(); } public int FieldCount() { return GetSpecialFieldCount(); } public int SpecialFieldCount() { return GetSpecialFieldCount(); }
		/// <summary>
		/// he(int) and hW(int) index the same parallel lists as the named getters, and hy(string)
		/// looks a value up by name.
		/// </summary>
		public string he(int index) { return GetSpecialFieldName(index); } public string hW(int index) { return GetSpecialFieldValue(index); } public string hy(string name) { return FindSpecialFieldValue(name); }
		public string GetFieldName(int index) { return GetSpecialFieldName(index); } public string GetFieldValue(int index) { return GetSpecialFieldValue(index); }
}
}
