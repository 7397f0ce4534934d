/*
 * Parses JSON fed one character at a time through a state machine and reports the pieces to an
 * optional ILabelWriter as open, close, value and whitespace events. A nesting stack holds the
 * kind of each open container (2 object, 3 array) so closing brackets can be checked. With DOM
 * building off, a markup stack tracks names whose close events are still due. With BuildDom on,
 * each object member and array element becomes a DomNode under a root named json, linked in once
 * its value ends. Path selection then runs over that tree.
 */
using System;
using System.Globalization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace MimeCore {
internal sealed class JsonDomParser : ITimeoutSettings {

	/// <summary>
	/// WriteChar raises this before processing, so during processing it is the 1-based position of
	/// the current character, and nodes take their offsets from it.
	/// </summary>
	private int position = 0;
	/// <summary>
	/// 0/1 before the root, 4 await key or '}', 5 await value, 6 in key, 7 in string value, 8 in
	/// number, 9 in literal, 10 await ':', 11 after a value, 13 after the root closed.
	/// </summary>
	private int state = 0;
	private NestingStack nesting = new NestingStack();
	private ObjectList markupStack = new ObjectList();
	/// <summary>
	/// Created as the root named json at the first container, even with DOM building off.
	/// </summary>
	protected internal DomNode currentNode = null;
	protected internal DomNode selectedNode = null;
	private RequestBuilder contentCache = null;
	private RequestBuilder token = null;
	private bool buildDom = false;
	private bool useNodePath = true;
	private string extraWhitespace = "";
	private string currentPath = "";
	/// <summary>
	/// The early returns for whitespace in the structural states skip the update, so for '{ }' this
	/// still holds '{'.
	/// </summary>
	private char lastChar = '\0';
	/// <summary>
	/// Set by a leading '(' so that one ')' is accepted after the root.
	/// </summary>
	private bool inCallback = false;
	private int escapeCount = 0;
	private bool decodeEscapes = false;
	private bool allowTrailing = false;
	/// <summary>
	/// When set, brackets get their own open and close events; otherwise each array element is
	/// reported as an unnamed node.
	/// </summary>
	private bool reportBrackets = false;

	/// <summary>
	/// Stays null when the constructor's object is not an ILabelWriter, and every Report method
	/// then does nothing.
	/// </summary>
	private ILabelWriter writer = null;

	public JsonDomParser(object writer, object settings) : base(settings) {
		if (writer is ILabelWriter) {
			this.writer = (ILabelWriter)writer;
		}
		this.Reset();
	}


	/// <summary>
	/// Creating a new content buffer here turns recording back on after every reset.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	private void Reset() {
		this.lastChar = '\0';
		this.escapeCount = 0;
		this.position = 0;
		this.state = 0;
		this.inCallback = false;
		this.nesting.Reset();
		this.markupStack.Clear();
		this.contentCache = new RequestBuilder();
		this.token = new RequestBuilder();
		this.currentNode = null;
		this.selectedNode = null;
		this.P("utf-8");
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public void ResetAll() {
		this.Reset();
		this.currentPath = "";
		this.w(null);
	}

	/// <summary>
	/// Reads the recording flag back as 'True' or 'False', or switches recording on or off; other
	/// fields go to the base class.
	/// </summary>
	protected internal override string ResolveValue(FieldReader field) {
		if (field.A("CacheContent")) {
			if (field.y()) {
				return ""+this.IsRecording();
			} else this.EnableContentRecording(field.I());
		} else {
			return base.ResolveValue(field);
		}
		return "";
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool GetBuildDom() {
		return this.buildDom;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public void SetBuildDom(bool value) {
		this.buildDom = value;
	}


	/// <summary>
	/// Turning recording on discards earlier content, so offsets match the cache only when
	/// recording ran from the start of the input.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void EnableContentRecording(bool enable) {
		this.contentCache = (enable) ? new RequestBuilder(65536) : null;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool IsRecording() {
		return (this.contentCache != null);
	}


	[MethodImpl(MethodImplOptions.Synchronized)]
	public ObjectList GetChildNodes() {
		if (this.selectedNode == null) {
			return new ObjectList();
		} else {
			return this.selectedNode.GetChildren();
		}
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public string GetSelectedName() {
		if (this.selectedNode == null) {
			return "";
		} else {
			return this.selectedNode.GetName();
		}
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public string GetSelectedParentName() {
		if (this.selectedNode == null || this.selectedNode.GetParent() == null) {
			return "";
		} else {
			return this.selectedNode.GetParent().GetName();
		}
	}


	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool HasNode(string path) {
		DomNode node;
		if (path == null || path.Equals("") || path.Equals(".")) {
			return false;
		}
		if (this.currentNode == null) {
			return false;
		}
		node = this.FindNode(path);
		return (node != null);
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public string GetCurrentPath() {
		return this.currentPath;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public void SelectOrThrow(string path) {
		if (path == null || path.Equals("") || path.Equals(".")) {
			return;
		}
		if (!this.TrySelect(path)) {
			throw new EngineException(10233, "Invalid XPath.");
		}
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool TrySelect(string path) {
		DomNode node;
		if (path == null || path.Equals("") || path.Equals(".")) {
			return false;
		}
		if (this.currentNode == null) {
			throw new EngineException(10234, "DOM tree unavailable (set BuildDOM to true and reparse).");
		}
		node = this.FindNode(path);
		if (node != null) {
			this.selectedNode = node;
			if (this.useNodePath) {
				this.currentPath = node.GetPath();
			} else {
				this.currentPath = path;
			}
		}
		return (node != null);
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public DomNode FindNode(string path) {
		Tokenizer tokens = new Tokenizer(path, "/");
		bool fromRoot = (path.StartsWith("/") || this.selectedNode == null);
		DomNode node = this.selectedNode;
		if (fromRoot) {
			node = this.currentNode;
		}
		if (tokens.I() && node != null) {
			node = node.Select(tokens, fromRoot);
		}
		return node;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public string GetSelectedSource() {
		if (this.selectedNode == null || this.contentCache == null) return "";
		return GetContent(this.selectedNode.StartOffset, this.selectedNode.EndOffset);
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public String GetContent(int start, int end) {
		return TextHelper.Slice(this.contentCache, start, end);
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public string GetSelectedText() {
		if (this.selectedNode == null) return "";
		return this.selectedNode.textBuffer.K();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public void WriteString(string text) {
		int length = text.Length;
		for (int i = 0; i < length; i++) {
			this.WriteChar(text[i]);
		}
	}


	[MethodImpl(MethodImplOptions.Synchronized)]
	protected internal void WriteChar(char ch) {
		if (this.contentCache != null) this.contentCache.A(ch);
		this.position++;
		this.ProcessChar(ch);
	}


	/// <summary>
	/// Some states set a new state and call this again with the same character, so a terminator
	/// that ends a value is then handled as structure. Malformed input throws EngineException
	/// 10232.
	/// </summary>
	private void ProcessChar(char ch) {
		string top;
		int kind;
		string literal;
		switch (this.state) {
			case 0:
			case 1:
				// The leading '(' is consumed; the root must be an object or an array.
				if (this.state == 0) {
					this.state = 1;
					if (ch == '(') {
						this.inCallback = true;
						break;
					}
				}
				if (this.IsWhitespace(ch)) {
					this.AppendToken(ch);
					return;
				}
				this.FlushToken(1);
				if (ch == '{') {
					this.BeginContainer(true, 2);
				} else if (ch == '[') {
					this.BeginContainer(true, 3);
				} else {
					throw new EngineException(10232, "Invalid JSON markup.");
				}
				break;
			case 4:
				this.escapeCount = 0;
				if (this.IsWhitespace(ch)) {
					this.AppendToken(ch);
					return;
				}
				this.FlushToken(1);
				// The brace goes through state 11 first, which checks nesting and empty objects,
				// and then the entry begun by '{' or ',' is closed.
				if (ch == '}') {
					this.state = 11;
					this.ProcessChar(ch);
					if (this.reportBrackets) {
						this.CloseMarkup("}");
						if (this.buildDom) this.CloseCurrent();
						else {
							top = (string)this.markupStack.w(this.markupStack.H() - 1);
							if (!top.Equals("[")) this.CloseMarkup(top);
						}
					} else this.CloseCurrent();
				} else if (ch == '"') {
					this.state = 6;
				} else {
					throw new EngineException(10232, "Invalid JSON markup.");
				}
				break;
			// Here ']' also ends an array after a trailing comma.
			case 5:
				this.escapeCount = 0;
				if (this.IsWhitespace(ch)) {
					this.AppendToken(ch);
					return;
				}
				this.FlushToken(1);
				if (ch == '"') {
					this.AppendToken(ch);
					this.state = 7;
				} else if (this.IsNumberChar(ch)) {
					this.AppendToken(ch);
					this.state = 8;
				} else if (ch == '{') {
					this.BeginContainer(true, 2);
				} else if (ch == '[') {
					this.BeginContainer(true, 3);
				} else if (ch == ']') {
					this.state = 11;
					this.ProcessChar(ch);
				} else {
					// Anything else starts a literal, checked against true, false and null when it
					// ends.
					this.AppendToken(ch);
					this.state = 9;
				}
				break;
			// The key's quotes are not kept. The key names the current node and opens a markup.
			case 6:
				if (this.escapeCount == 0) {
					if (ch == '\\') {
						this.AppendToken(ch);
						this.escapeCount = 1;
					} else if (ch == '"') {
						if (this.currentNode != null) {
							this.currentNode.SetName(this.DecodeEscapes(this.token.K()));
						}
						this.FlushToken(2);
						this.state = 10;
					} else {
						this.AppendToken(ch);
					}
				} else {
					this.AppendToken(ch);
					this.escapeCount--;
					if (ch == 'u') {
						this.escapeCount = 4;
					}
				}
				break;
			// Both quotes stay in the token; only escape decoding strips them.
			case 7:
				this.AppendToken(ch);
				if (this.escapeCount == 0) {
					if (ch == '\\') {
						this.escapeCount = 1;
					} else if (ch == '"') {
						this.FlushToken(0);
						// In bracket mode without a tree, an element directly inside an array gets
						// an empty close; otherwise the current entry is closed.
						if (this.reportBrackets && !this.buildDom && ((string)this.markupStack.w(this.markupStack.H()-1)).Equals("[")) this.CloseMarkup("");
						else this.CloseCurrent();
						this.state = 11;
					}
				} else {
					this.escapeCount--;
					if (ch == 'u') {
						this.escapeCount = 4;
					}
				}
				break;
			// Only IsNumberChar characters are accepted; the order of signs, dots and exponents is
			// not checked.
			case 8:
				if (this.IsWhitespace(ch) || this.IsValueTerminator(ch)) {
					this.FlushToken(0);
					if (this.reportBrackets && !this.buildDom && ((string)this.markupStack.w(this.markupStack.H()-1)).Equals("[")) this.CloseMarkup("");
					else this.CloseCurrent();
					this.state = 11;
					this.ProcessChar(ch);
				} else {
					if (this.IsNumberChar(ch)) {
						this.AppendToken(ch);
					} else {
						throw new EngineException(10232, "Invalid JSON markup.");
					}
				}
				break;
			case 9:
				if (this.IsWhitespace(ch) || this.IsValueTerminator(ch)) {
					literal = this.token.K();
					if (!TextHelper.EqualsIgnoreCase(literal, "true") && !TextHelper.EqualsIgnoreCase(literal, "false") && !TextHelper.EqualsIgnoreCase(literal, "null")) {
						throw new EngineException(10232, "Invalid JSON markup.");
					}
					this.FlushToken(0);
					if (this.reportBrackets && !this.buildDom && ((string)this.markupStack.w(this.markupStack.H()-1)).Equals("[")) this.CloseMarkup("");
					else this.CloseCurrent();
					this.state = 11;
					this.ProcessChar(ch);
				} else {
					// Up to five characters, the length of false, are gathered; a sixth throws.
					if (this.token.b() < 5) {
						this.AppendToken(ch);
					} else {
						throw new EngineException(10232, "Invalid JSON markup.");
					}
				}
				break;
			case 10:
				if (this.IsWhitespace(ch)) {
					this.AppendToken(ch);
					return;
				}
				this.FlushToken(1);
				if (ch == ':') {
					this.state = 5;
				} else {
					throw new EngineException(10232, "Invalid JSON markup.");
				}
				break;
			// ',' begins the next entry at the same level; a closing bracket must match the kind
			// popped.
			case 11:
				if (this.IsWhitespace(ch)) {
					this.AppendToken(ch);
					return;
				}
				this.FlushToken(1);
				switch (ch) {
					case ',':
						this.BeginContainer(false, this.nesting.Peek());
						break;
					case '}':
						kind = this.nesting.Pop();
						if (kind != 2) {
							throw new EngineException(10232, "Invalid JSON markup.");
						}
						// For an empty object the node begun for a first member has no key, so it
						// is left behind without being linked to the parent.
						if (this.lastChar == '{') {
							if (this.buildDom) this.currentNode = this.currentNode.GetParent();
						} else {
							if (this.reportBrackets) {
								this.CloseMarkup("}");
								if (this.buildDom) this.CloseCurrent();
								else {
									top = (string)this.markupStack.w(this.markupStack.H() - 1);
									if (!top.Equals("[")) this.CloseMarkup(top);
								}
							} else this.CloseCurrent();
						}
						// After the outer container only whitespace, the wrapper's ')' or, with
						// allowTrailing, anything may follow.
						if (this.nesting.Count() == 0) {
							this.state = 13;
						}
						break;
					case ']':
						kind = this.nesting.Pop();
						if (kind != 3) {
							throw new EngineException(10232, "Invalid JSON markup.");
						}
						// An empty array's node is dropped the same way, after an unnamed close
						// when brackets are not reported.
						if (this.lastChar == '[') {
							if (!this.reportBrackets) this.CloseMarkup("");
							if (this.buildDom) this.currentNode = this.currentNode.GetParent();
						}
						if (this.reportBrackets) {
							this.CloseMarkup("]");
							if (this.buildDom) this.CloseCurrent();
							else {
								top = (string)this.markupStack.w(this.markupStack.H() - 1);
								if (!top.Equals("[")) this.CloseMarkup(top);
							}
						} else this.CloseCurrent();
						if (this.nesting.Count() == 0) {
							this.state = 13;
						}
						break;
					default:
						throw new EngineException(10232, "Invalid JSON markup.");
				}
				break;
			case 13:
				if (this.inCallback && ch == ')') {
					this.inCallback = false;
				} else if (!(this.allowTrailing || this.IsWhitespace(ch))) {
					throw new EngineException(10232, "Invalid JSON markup.");
				}
				break;
		}
		this.lastChar = ch;
	}


	/// <summary>
	/// Does nothing unless decodeEscapes is set. Known escapes become their characters, unknown
	/// ones keep the backslash, and a quote at the first or last position is dropped.
	/// </summary>
	private string DecodeEscapes(string text) {
		RequestBuilder result;
		char ch;
		int i;
		byte[] bytes;
		if (text == null || text.Length == 0 || !this.decodeEscapes) return text;
		result = new RequestBuilder();
		i = 0;
		while (i < text.Length) {
			ch = text[i];
			if (ch == '\\' && i < text.Length-1) {
				i++; ch = text[i];
				switch (ch) {
					case '"': 
					case '/': 
					case '\\': 
						result.A(ch);
						break;
					case 'b': 
						result.A('\b');
						break;
					case 'f': 
						result.A('\f');
						break;
					case 'n': 
						result.A('\n');
						break;
					case 'r': 
						result.A('\r');
						break;
					case 't': 
						result.A('\t');
						break;
					case 'u': 
						if (i < text.Length-4) {
							bytes = new byte[2];
							bytes[0] = (byte)(int.Parse(TextHelper.Slice(text, i+1, i+3), NumberStyles.HexNumber) & 0xFF);
							bytes[1] = (byte)(int.Parse(TextHelper.Slice(text, i+3, i+5), NumberStyles.HexNumber) & 0xFF);
							result.A((char)(((bytes[0] & 0xFF) << 8) | (bytes[1] & 0xFF)));
							i = i+4;
						} else {
							result.A('\\');
							result.A(ch);
						}
						break;
					default:
						result.A('\\');
						result.A(ch);
						break;
				}
			} else if (ch == '"' && (i == 0 || i == text.Length-1)) {
				// The enclosing quotes are dropped.
			} else {
				result.A(ch);
			}
			i++;
		}
		return result.K();
	}


	[MethodImpl(MethodImplOptions.Synchronized)]
	private void BeginContainer(bool push, int kind) {
		if (push) {
			this.nesting.Push(kind);
		}
		if (this.currentNode == null) {
			this.currentNode = new DomNode(this.currentNode, "json", this.position);
			this.OpenMarkup("json");
		}
		if (kind == 2) {
			if (this.buildDom) {
				this.currentNode = new DomNode(this.currentNode, this.position);
			}
			if (this.reportBrackets && push) this.OpenMarkup("{");
			this.state = 4;
		} else {
			if (this.buildDom) {
				this.currentNode = new DomNode(this.currentNode, "", this.position);
			}
			// Without bracket reporting each element opens an unnamed markup; with it only '[' is
			// reported.
			if (this.reportBrackets) {
				if (push) this.OpenMarkup("[");
			} else this.OpenMarkup("");
			this.state = 5;
		}
	}


	private void CloseCurrent() {
		this.CloseMarkupNode((this.currentNode == null) ? "" : this.currentNode.GetName());
	}


	/// <summary>
	/// Records the end offset, links the finished node into its parent and moves up. The root has
	/// no parent and stays current.
	/// </summary>
	private void CloseMarkupNode(string name) {
  		this.CloseMarkup(name);
		if (this.buildDom) {
			this.currentNode.EndOffset = this.position;
			if (this.currentNode.GetParent() != null) {
				this.currentNode.GetParent().AppendChild(this.currentNode);
				this.currentNode = this.currentNode.GetParent();
		   	}
	   	}
	}


	private void AppendToken(char ch) {
		this.token.A(ch);
	}


	/// <summary>
	/// Mode 0 reports decoded value text and appends it to the current node. Mode 1 reports
	/// gathered whitespace. Mode 2 opens a markup named by the raw key.
	/// </summary>
	private void FlushToken(int mode) {
		string text;
	  	switch (mode) {
			case 0:
				if (this.token.b() > 0) {
					text = this.DecodeEscapes(this.token.K());
					this.ReportNumber(text);
					if (this.currentNode != null) {
		   				this.currentNode.textBuffer.A(text);
					}
        		}
				break;
			case 1:
				if (this.token.b() > 0) {
					this.ReportString(this.token.K());
        		}
				break;
			case 2:
				this.OpenMarkup(this.token.K());
				break;
		  }
		this.token.w(0);
	}


	private bool IsWhitespace(char ch) {
		// Space, tab, newline, carriage return and form feed, plus any character in
		// extraWhitespace.
		return ch == ' ' || ch == '\t' || ch == '\n' || ch == '\r' || ch == '\f' || this.extraWhitespace.IndexOf(ch) != -1;
	}

	private bool IsNumberChar(char ch) {
		return ch >= '0' && ch <= '9' || ch == '-' || ch == '+' || ch == '.' || ch == 'e' || ch == 'E';
	}

	private bool IsValueTerminator(char ch) {
		return ch == ',' || ch == '}' || ch == ']';
	}

	private void OpenMarkup(string name) {
		if (!this.buildDom) this.markupStack.Add(name);
		this.ReportOpen(name);
	}

	/// <summary>
	/// Without bracket reporting, the name is replaced by the stack top, which is popped. With it,
	/// ']' pops '[', '}' pops any top that is not '[', and equal names pop; the close is reported
	/// either way.
	/// </summary>
	private void CloseMarkup(string name) {
		string top;
		if (!this.buildDom && this.markupStack.H() > 0) {
			if (this.reportBrackets) {
				top = (string)this.markupStack.w(this.markupStack.H()-1);
				if (top.Equals(name) || (name.Equals("]") && top.Equals("[")) || (name.Equals("}") && !top.Equals("[")))
					this.markupStack.MM(this.markupStack.H()-1);
			} else {
				name = (string)this.markupStack.w(this.markupStack.H()-1);
				this.markupStack.MM(this.markupStack.H()-1);
			}
		}
		this.ReportNode(name);
	}

	public void ReportNumber(string text) {
		if (this.writer != null) {
			this.writer.WriteBytes(TextHelper.GetBytes(text, this.b()));
		}
	}

	public void ReportNode(string text) {
		if (this.writer != null) {
			this.writer.WriteText(text);
		}
	}

	public override void ReportError(int code, string message) {
		if (this.writer != null) {
		   	this.writer.Append(code, message);
		}
	}

	public void ReportString(string text) {
		if (this.writer != null) {
			this.writer.WriteLine(text);
		}
	}

	public void ReportOpen(string text) {
		if (this.writer != null) {
			this.writer.WriteField(text);
		}
	}

}

}
