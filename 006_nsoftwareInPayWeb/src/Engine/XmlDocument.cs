// The engine's own XML reader, written from its callers (aggregate, response and HTML-form parsers). It reads the
// markup with its own tokenizer (relaxed mode also takes HTML: unquoted attributes, unclosed tags), reports each
// start tag, end tag and text to overridable hooks (subclasses such as HtmlFormWriter use them), and by default builds
// a tree that is walked with simple paths: "/Root/Child" (first match), "/Root/Child/" (the element itself),
// "/Root/Item[2]/Field" (the 2nd Item), "/Root/List/[3]" (the 3rd child of List, whatever its name), "/" (the root).
using System;
using System.Collections.Generic;
using System.Text;

namespace PaymentGateway {
	/// <summary>One attribute of the start tag being reported: Name() is its name, Value() its value.</summary>
	internal sealed class XmlAttributeItem {
		private readonly string name;
		private readonly string value;

		public XmlAttributeItem(string name, string value) {
			this.name = name;
			this.value = value;
		}

		public string Name() { return name; }
		public string Value() { return value; }

		/// <summary>Attributes are found by name (BundleList.IndexOf("name")).</summary>
		public override bool Equals(object obj) {
			string other = obj as string;
			if (other != null) return name == other;
			XmlAttributeItem item = obj as XmlAttributeItem;
			return item != null && item.name == name;
		}

		public override int GetHashCode() { return name.GetHashCode(); }
	}

	internal class XmlDocument : LicenseChecker {
		private sealed class Node {
			internal string Name;
			internal Node Parent;
			internal readonly List<Node> Children = new List<Node>();
			internal readonly List<XmlAttributeItem> Attributes = new List<XmlAttributeItem>();
			internal readonly StringBuilder Text = new StringBuilder();
		}

		private Node root;
		private Node open;
		private Node current;
		private bool buildDom = true;
		private bool relaxed;
		private BundleList attributes = new BundleList();
		private static readonly string[] VoidTags = { "br", "hr", "img", "input", "meta", "link", "area", "base", "col", "param" };

		public XmlDocument(object owner, object context) : base(context) {
		}

		// options: build the tree, tolerate loose (HTML) markup
		public int SetBuildDom(bool value) { buildDom = value; return 0; }
		public int SetRelaxed(bool value) { relaxed = value; return 0; }
		public int SetLenient(bool value) { return SetRelaxed(value); }
		public int SetHtmlMode(bool value) { return SetRelaxed(value); }

		/// <summary>Forgets the loaded document.</summary>
		public int Reset() { root = null; open = null; current = null; attributes = new BundleList(); return 0; }

		/// <summary>Attributes of the start tag being reported (XmlAttributeItem).</summary>
		public BundleList GetAttributes() { return attributes; }

		// hooks, called while reading; each default hands on to the next name, the last one builds the tree
		/// <summary>Called before a document is read; clears what was read before.</summary>
		public virtual void Finish() { Reset(); }
		public virtual void ReadInputTag(string namespaceUri, string name, string qualifiedName, bool isEmpty) { WriteStart(namespaceUri, name, qualifiedName, isEmpty); }
		public virtual void WriteStart(string namespaceUri, string name, string qualifiedName, bool isEmpty) { TrackElementStart(namespaceUri, name, qualifiedName, isEmpty); }
		public virtual void TrackElementStart(string namespaceUri, string name, string qualifiedName, bool isEmpty) {
			if (!buildDom) return;
			Node node = new Node();
			node.Name = qualifiedName;
			node.Attributes.AddRange((XmlAttributeItem[])attributes.ToArray(typeof(XmlAttributeItem)));
			node.Parent = open;
			if (open == null) { if (root == null) root = node; } else open.Children.Add(node);
			if (!isEmpty) open = node;
		}
		public virtual void StartScript(string namespaceUri, string name, string qualifiedName, bool isEmpty) { WriteEnd(namespaceUri, name, qualifiedName, isEmpty); }
		public virtual void WriteEnd(string namespaceUri, string name, string qualifiedName, bool isEmpty) { ValidateElementEnd(namespaceUri, name, qualifiedName, isEmpty); }
		public virtual void ValidateElementEnd(string namespaceUri, string name, string qualifiedName, bool isEmpty) {
			if (!buildDom || open == null || isEmpty) return;
			Node node = open;
			while (node != null && node.Name != qualifiedName) node = node.Parent;
			if (node == null) {
				if (relaxed) return;
				throw new EngineException(101, "Invalid XML: unexpected end tag </" + qualifiedName + ">.");
			}
			if (node != open && !relaxed) throw new EngineException(101, "Invalid XML: <" + open.Name + "> is not closed before </" + qualifiedName + ">.");
			open = node.Parent;
		}
		public virtual void WriteText(string text) { SetCurrentValue(text); }
		public virtual void WriteRaw(string text) { SetCurrentValue(text); }
		public virtual void SetCurrentValue(string text) {
			if (buildDom && open != null) open.Text.Append(text);
		}

		/// <summary>Reads a document: reports its parts to the hooks; the root becomes the current element.
		/// Empty input reads as an empty document (no element is found in it).</summary>
		public int Parse(string xml) {
			Finish();
			string text = xml ?? "";
			if (text.Trim().Length == 0) return 0;
			int pos = 0;
			int depth = 0;
			bool sawRoot = false;
			while (pos < text.Length) {
				int lt = text.IndexOf('<', pos);
				if (lt < 0) lt = text.Length;
				if (lt > pos) {
					string chunk = text.Substring(pos, lt - pos);
					if (depth > 0) WriteText(Decode(chunk));
					else if (chunk.Trim().Length > 0 && !relaxed) throw new EngineException(101, "Invalid XML: text outside the root element.");
				}
				if (lt >= text.Length) break;
				if (Starts(text, lt, "<!--")) { pos = Skip(text, lt, "-->"); continue; }
				if (Starts(text, lt, "<![CDATA[")) {
					int end = text.IndexOf("]]>", lt, StringComparison.Ordinal);
					if (end < 0) throw new EngineException(101, "Invalid XML: CDATA section is not closed.");
					WriteRaw(text.Substring(lt + 9, end - lt - 9));
					pos = end + 3;
					continue;
				}
				if (Starts(text, lt, "<?")) { pos = Skip(text, lt, "?>"); continue; }
				if (Starts(text, lt, "<!")) { pos = Skip(text, lt, ">"); continue; }
				int close = FindTagEnd(text, lt);
				if (close < 0) throw new EngineException(101, "Invalid XML: tag is not closed.");
				string tag = text.Substring(lt + 1, close - lt - 1);
				pos = close + 1;
				if (tag.StartsWith("/")) {
					string endName = tag.Substring(1).Trim();
					attributes = new BundleList();
					StartScript("", LocalName(endName), endName, false);
					if (depth > 0) depth--;
					continue;
				}
				bool empty = tag.EndsWith("/");
				if (empty) tag = tag.Substring(0, tag.Length - 1);
				string name = ReadAttributes(tag);
				if (name.Length == 0) throw new EngineException(101, "Invalid XML: empty tag name.");
				if (relaxed && Array.IndexOf(VoidTags, name.ToLowerInvariant()) >= 0) empty = true;
				if (depth == 0 && sawRoot && !relaxed) throw new EngineException(101, "Invalid XML: more than one root element.");
				sawRoot = true;
				ReadInputTag("", LocalName(name), name, empty);
				if (!empty) depth++;
				else StartScript("", LocalName(name), name, true);
			}
			if (!sawRoot) throw new EngineException(101, "Invalid XML: no root element.");
			if (depth > 0 && !relaxed) throw new EngineException(101, "Invalid XML: the document ends inside an element.");
			open = null;
			current = root;
			return 0;
		}
		public new int de(string xml) { return Parse(xml); }
		public int Input(string xml) { return Parse(xml); }
		public int LoadText(string xml) { return Parse(xml); }

		private static bool Starts(string text, int at, string value) {
			return string.CompareOrdinal(text, at, value, 0, value.Length) == 0;
		}

		private static int Skip(string text, int at, string end) {
			int found = text.IndexOf(end, at, StringComparison.Ordinal);
			if (found < 0) throw new EngineException(101, "Invalid XML: markup is not closed.");
			return found + end.Length;
		}

		private static int FindTagEnd(string text, int at) {
			char quote = '\0';
			for (int index = at + 1; index < text.Length; index++) {
				char c = text[index];
				if (quote != '\0') { if (c == quote) quote = '\0'; }
				else if (c == '"' || c == '\'') quote = c;
				else if (c == '>') return index;
			}
			return -1;
		}

		private static string LocalName(string name) {
			int colon = name.IndexOf(':');
			return colon < 0 ? name : name.Substring(colon + 1);
		}

		/// <summary>Reads "name a='1' b=2 c" into the attribute list; returns the tag name.</summary>
		private string ReadAttributes(string tag) {
			attributes = new BundleList();
			int pos = 0;
			while (pos < tag.Length && !char.IsWhiteSpace(tag[pos])) pos++;
			string name = tag.Substring(0, pos);
			while (pos < tag.Length) {
				while (pos < tag.Length && char.IsWhiteSpace(tag[pos])) pos++;
				int start = pos;
				while (pos < tag.Length && tag[pos] != '=' && !char.IsWhiteSpace(tag[pos])) pos++;
				if (pos == start) { pos++; continue; }
				string attribute = tag.Substring(start, pos - start);
				while (pos < tag.Length && char.IsWhiteSpace(tag[pos])) pos++;
				string value = "";
				if (pos < tag.Length && tag[pos] == '=') {
					pos++;
					while (pos < tag.Length && char.IsWhiteSpace(tag[pos])) pos++;
					if (pos < tag.Length && (tag[pos] == '"' || tag[pos] == '\'')) {
						char quote = tag[pos++];
						int end = tag.IndexOf(quote, pos);
						if (end < 0) end = tag.Length;
						value = tag.Substring(pos, end - pos);
						pos = end + 1;
					}
					else {
						if (!relaxed) throw new EngineException(101, "Invalid XML: attribute value of " + attribute + " is not quoted.");
						start = pos;
						while (pos < tag.Length && !char.IsWhiteSpace(tag[pos])) pos++;
						value = tag.Substring(start, pos - start);
					}
				}
				else if (!relaxed) throw new EngineException(101, "Invalid XML: attribute " + attribute + " has no value.");
				attributes.Add(new XmlAttributeItem(attribute, Decode(value)));
			}
			return name;
		}

		private static string Decode(string text) {
			return text.IndexOf('&') < 0 ? text : System.Net.WebUtility.HtmlDecode(text);
		}

		private Node Find(string path) {
			if (root == null || path == null) return null;
			if (path.Trim('/').Length == 0) return root;
			string[] steps = path.Trim('/').Split('/');
			Node node = null;
			foreach (string step in steps) {
				if (step.Length == 0) continue;
				string name = step;
				int position = 1;
				int bracket = step.IndexOf('[');
				if (bracket >= 0 && step.EndsWith("]")) {
					if (!int.TryParse(step.Substring(bracket + 1, step.Length - bracket - 2), out position)) return null;
					name = step.Substring(0, bracket);
				}
				IList<Node> candidates = node == null ? (IList<Node>)new Node[] { root } : node.Children;
				int seen = 0;
				Node match = null;
				foreach (Node candidate in candidates) {
					if (name.Length > 0 && candidate.Name != name && LocalName(candidate.Name) != name) continue;
					if (++seen == position) { match = candidate; break; }
				}
				if (match == null) return null;
				node = match;
			}
			return node;
		}

		/// <summary>Is there an element at the path.</summary>
		public bool HasPath(string path) { return Find(path) != null; }
		public bool TryPath(string path) { Node node = Find(path); if (node != null) current = node; return node != null; }

		/// <summary>Makes the element at the path current; an error when there is none.</summary>
		public int SelectPath(string path) {
			Node node = Find(path);
			if (node == null) throw new EngineException(102, "XPath not found: " + path);
			current = node;
			return 0;
		}
		public int SetXPath(string path) { return SelectPath(path); }
		public int MoveTo(string path) { return SelectPath(path); }

		private Node Current() {
			if (current == null) throw new EngineException(103, "No XML document is loaded.");
			return current;
		}

		private static void InnerText(Node node, StringBuilder into) {
			into.Append(node.Text);
			foreach (Node child in node.Children) InnerText(child, into);
		}

		/// <summary>Text of the current element (with the text of its children).</summary>
		public string GetText() { StringBuilder text = new StringBuilder(); InnerText(Current(), text); return text.ToString(); }
		public string GetValue() { return GetText(); }
		public string GetInnerText() { return GetText(); }
		/// <summary>Name of the current element.</summary>
		public string ElementName() { return Current().Name; }
		/// <summary>Number of child elements of the current element.</summary>
		public int ChildCount() { return Current().Children.Count; }
		public int AttributeCount() { return Current().Attributes.Count; }
		public string AttributeName(int index) { return Current().Attributes[index].Name(); }
		public string AttributeValue(int index) { return Current().Attributes[index].Value(); }
		/// <summary>Value of a named attribute of the current element, "" when absent.</summary>
		public new string dt(string name) {
			foreach (XmlAttributeItem item in Current().Attributes) if (item.Name() == name) return item.Value();
			return "";
		}
		public string df(string name) { return dt(name); }
	}
}
