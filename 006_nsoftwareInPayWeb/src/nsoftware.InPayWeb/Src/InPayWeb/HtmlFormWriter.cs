/*
 * Collects the name and value of each input tag into two parallel lists, plus page text outside
 * scripts, from XmlDocument callbacks. NameAt and ValueAt share one index. Finish empties
 * everything, stops text capture and resets the base document.
 */
using System;

namespace PaymentGateway {
	internal sealed class HtmlFormWriter : XmlDocument {
		private bool textEnabled;
		private TextBuilder text = new TextBuilder();
		private CsvBuilder names = new CsvBuilder();
		private CsvBuilder values = new CsvBuilder();
		internal HtmlFormWriter(object context) : base(null, context) {
			textEnabled = true;
		}

		public override void Finish() {
			names.Clear();
			this.values.Clear();
			this.text.X();

			textEnabled = false;
			try { 
				base.Reset();
			} catch (EngineException) {
			}
		}

		internal string NameAt(int index) {
			return names.Get(index);
		}

		internal string ValueAt(int index) {
			return this.values.Get(index);
		}

		internal int NameCount() {
			return names.Count();
		}

		internal string Text() {
			return this.text.q();
		}

		public override void WriteText(string value) {
			// Text is kept only while textEnabled is true. ReadInputTag turns it off at a script
			// tag, and StartScript turns it back on.
			if (textEnabled) {
				this.text.e(value);
				this.text.e(" ");
			}
		}

		public override void ReadInputTag(string namespaceUri, string tagName, string qualifiedName, bool isEmpty) {
			if (ByteArrayCopier.EqualsIgnoreCase(tagName, "script")) {
				textEnabled = false;
			} else if (ByteArrayCopier.EqualsIgnoreCase(tagName, "input")) {
				int nameIndex = GetAttributes().IndexOf("name");
				int valueIndex = GetAttributes().IndexOf("value");
				// Only all-lowercase and all-uppercase attribute names are tried.
				if (nameIndex == -1) { nameIndex = GetAttributes().IndexOf("NAME"); }
				if (valueIndex == -1) { valueIndex = GetAttributes().IndexOf("VALUE"); }
				if (nameIndex != -1) { names.dp(((XmlAttributeItem)GetAttributes().Get(nameIndex)).Value()); }
				// A value is added only when a name was added, and an empty value is used when
				// there is no value attribute. This keeps both lists the same length.
				if (nameIndex != -1) { if (valueIndex == -1) { this.values.dp(""); } else { this.values.dp(((XmlAttributeItem)GetAttributes().Get(valueIndex)).Value()); } }
			}

		}

		public override void StartScript(string namespaceUri, string tagName, string qualifiedName, bool isEmpty) {
			if (ByteArrayCopier.EqualsIgnoreCase(tagName, "script")) {
				textEnabled = true;
			}
		}
	}
}
