// The engine's own XML reader, written from its callers (aggregate and response parsers). It loads a document and
// walks it with simple paths: "/Root/Child" (first match), "/Root/Child/" (the element itself),
// "/Root/Item[2]/Field" (the 2nd Item) and "/Root/List/[3]" (the 3rd child of List, whatever its name).
using System;
using System.Collections.Generic;

namespace PaymentGateway {
	internal class XmlDocument : LicenseChecker {
		private System.Xml.XmlDocument document;
		private System.Xml.XmlElement current;
		private bool buildDom = true;
		private bool relaxed;

		public XmlDocument(object owner, object context) : base(context) {
		}

		// options: build the tree, tolerate loose markup
		public int dy(bool value) { buildDom = value; return 0; }
		public int SetBuildDom(bool value) { return dy(value); }
		public int dC(bool value) { relaxed = value; return 0; }
		public int SetRelaxed(bool value) { return dC(value); }
		public int SetLenient(bool value) { return dC(value); }

		/// <summary>Loads a document; the root element becomes the current element.</summary>
		public int dp(string xml) {
			System.Xml.XmlDocument loaded = new System.Xml.XmlDocument();
			loaded.XmlResolver = null;
			string text = xml ?? "";
			if (relaxed) text = text.Trim();
			try {
				loaded.LoadXml(text);
			}
			catch (System.Xml.XmlException ex) {
				throw new EngineException(ex, 101, "Invalid XML: " + ex.Message);
			}
			document = loaded;
			current = document.DocumentElement;
			return 0;
		}
		public int Parse(string xml) { return dp(xml); }
		public new int de(string xml) { return dp(xml); }
		public int LoadText(string xml) { return dp(xml); }

		/// <summary>Forgets the loaded document.</summary>
		public int dh() { document = null; current = null; return 0; }
		public int Reset() { return dh(); }

		private System.Xml.XmlElement Find(string path) {
			if (document == null || document.DocumentElement == null || path == null) return null;
			string[] steps = path.Trim('/').Split('/');
			System.Xml.XmlElement node = null;
			if (path.Trim('/').Length == 0) return document.DocumentElement;
			for (int i = 0; i < steps.Length; i++) {
				string step = steps[i];
				if (step.Length == 0) continue;
				string name = step;
				int position = 1;
				int open = step.IndexOf('[');
				if (open >= 0 && step.EndsWith("]")) {
					if (!int.TryParse(step.Substring(open + 1, step.Length - open - 2), out position)) return null;
					name = step.Substring(0, open);
				}
				List<System.Xml.XmlElement> candidates = new List<System.Xml.XmlElement>();
				if (node == null) {
					candidates.Add(document.DocumentElement);
				}
				else {
					foreach (System.Xml.XmlNode child in node.ChildNodes) {
						System.Xml.XmlElement element = child as System.Xml.XmlElement;
						if (element != null) candidates.Add(element);
					}
				}
				int seen = 0;
				System.Xml.XmlElement match = null;
				foreach (System.Xml.XmlElement candidate in candidates) {
					if (name.Length > 0 && candidate.LocalName != name && candidate.Name != name) continue;
					if (++seen == position) { match = candidate; break; }
				}
				if (match == null) return null;
				node = match;
			}
			return node;
		}

		/// <summary>Is there an element at the path.</summary>
		public bool dj(string path) { return Find(path) != null; }
		public bool HasPath(string path) { return dj(path); }
		public bool TryPath(string path) { System.Xml.XmlElement node = Find(path); if (node != null) current = node; return node != null; }

		/// <summary>Makes the element at the path current; an error when there is none.</summary>
		public int dZ(string path) {
			System.Xml.XmlElement node = Find(path);
			if (node == null) throw new EngineException(102, "XPath not found: " + path);
			current = node;
			return 0;
		}
		public int SelectPath(string path) { return dZ(path); }
		public int SetXPath(string path) { return dZ(path); }
		public int MoveTo(string path) { return dZ(path); }

		private System.Xml.XmlElement Current() {
			if (current == null) throw new EngineException(103, "No XML document is loaded.");
			return current;
		}

		/// <summary>Text of the current element.</summary>
		public string dC() { return Current().InnerText; }
		public string GetText() { return dC(); }
		public string GetValue() { return dC(); }
		public string GetInnerText() { return dC(); }
		/// <summary>Name of the current element.</summary>
		public string @do() { return Current().Name; }
		/// <summary>Number of child elements of the current element.</summary>
		public int dX() {
			int count = 0;
			foreach (System.Xml.XmlNode child in Current().ChildNodes) if (child is System.Xml.XmlElement) count++;
			return count;
		}
		public int AttributeCount() { return Current().Attributes.Count; }
		public string AttributeName(int index) { return Current().Attributes[index].Name; }
		public string AttributeValue(int index) { return Current().Attributes[index].Value; }
		/// <summary>Value of an attribute of the current element, "" when absent.</summary>
		public new string dt(string name) { return Current().GetAttribute(name); }
		public string df(string name) { return dt(name); }
	}
}
