/*
 * Models one node of a parsed document tree. Each node keeps its parent, a doubly linked list of
 * children with a count, start and end offsets into the source, and its own text buffer. Select
 * resolves a tokenized path one step at a time, recursing into the match for each later step.
 * Steps can be names, '.', '..' or '*', with a 1-based position predicate or last() with an
 * optional offset. GetPath goes the other way and builds the absolute path down to this node.
 */
using System;
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace MimeCore {
internal sealed class DomNode : MimeEntity {

	private DomNode parent;
	private DomNode previousSibling;
	private DomNode nextSibling;
	private DomNode firstChild;
	private DomNode lastChild;
	internal int StartOffset;
	internal int EndOffset;
	internal RequestBuilder textBuffer = new RequestBuilder();

	private int childCount = 0;
	private string name = "";
	/// <summary>
	/// Set by Select when a position predicate matches; it stays 0 otherwise.
	/// </summary>
	private int index = 0;

	public DomNode() { }

	public DomNode(DomNode parent, int startOffset) : this(parent, "", startOffset) { }

	public DomNode(DomNode parent, string name, int startOffset) {
		this.name = name;
		this.parent = parent;
		this.StartOffset = startOffset;
	}


	[MethodImpl(MethodImplOptions.Synchronized)]
	public string GetName() { return this.name; }
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void SetName(string name) {
		this.name = name;
	}

	/// <summary>
	/// An unnamed node, such as an array element, shows as its position: '[3]' after predicate 3
	/// matched it, '[0]' if no predicate ever did.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	private string GetSegment() {
		if (this.name.Length != 0) {
			return this.name;
		} else {
			return "[" + this.index + "]";
		}
	}

	/// <summary>
	/// Recurses up to the root, so node b under a root named json gives /json/b.
	/// </summary>
	public string GetPath() {
		string path = "";
		if (this.parent != null) {
			path = this.parent.GetPath();
		}
		return path + "/" + this.GetSegment();
	}

	public DomNode GetParent() {
		return this.parent;
	}

	/// <summary>
	/// Returns detached copies that hold only the name, the start offset and the text. They have no
	/// parent, end offset or children, and each has its own buffer, so changing them leaves the
	/// tree alone.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public ObjectList GetChildren() {
		ObjectList children = new ObjectList(this.childCount);
		DomNode child = this.firstChild;
		while (child != null) {
			DomNode copy = new DomNode(null, child.name, child.StartOffset);
			copy.SetText(child.GetText());
			children.Add(copy);
			child = child.nextSibling;
		}
		return children;
	}

	/// <summary>
	/// With fromRoot the first token must name this node itself, and a numeric predicate is then
	/// accepted only as 1. After a match, the remaining tokens are resolved from the found node
	/// with fromRoot false.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public DomNode Select(Tokenizer path, bool fromRoot) {
		DomNode found = null;
		string segment = path.K();
		int start, end;
		string predicate, offsetText;
		int lastIndex;
		if (segment.Equals(".")) {
			found = this;
		} else if (segment.Equals("..")) {
			found = this.parent;
		} else {
			start = 0; end = 0;
			predicate = "";
			// Splits 'item[2]' into the name 'item' and the predicate '2'.
			if ((start = segment.IndexOf("[")) > -1) {
				end = segment.IndexOf("]", start);
				predicate = TextHelper.Slice(segment, start+1, end).Trim();
				segment = TextHelper.Slice(segment, 0, start).Trim();
			}
			if (predicate.Length > 0 && this.firstChild != null) {
				if (IsNumeric(predicate)) {
					start = ParseNumber(predicate);
					// The bound counts all children, not only those with the name, so a predicate
					// past the last match passes here and found ends up null.
					if (start < 1 || start > this.childCount) {
						return null;
					}
					if (!fromRoot) {
						found = this.firstChild;
						while (found != null) {
							if (found.MatchesName(segment)) {
								start--;
								if (start == 0) {
									break;
								}
							}
							found = found.nextSibling;
						}
						if (found != null) {
							found.index = ParseNumber(predicate);
						}
					} else {
						if (start != 1) {
							return null;
						}
					}
				} else if (predicate.StartsWith("last()")) {
					end = 0;
					if ((start = predicate.IndexOf("-")) > -1) {
						offsetText = TextHelper.SubstringFrom(predicate, start+1).Trim();
						if (IsNumeric(offsetText)) {
							end = ParseNumber(offsetText);
						} else {
							return null;
						}
					}
					found = this.lastChild;
					// The recorded index is the child count minus the offset: 5 children with
					// 'last()-1' give 4.
					lastIndex = found.parent.childCount - end;
					while (found != null) {
						if (found.MatchesName(segment)) {
							if (end == 0) {
								break;
							}
							end--;
						}
						found = found.previousSibling;
					}
					if (found != null) {
						found.index = lastIndex;
					}
				} else {
					return null;
				}
			} else {
				if (!fromRoot) {
					found = this.firstChild;
					while (found != null) {
						if (found.MatchesName(segment)) {
							break;
						}
						found = found.nextSibling;
					}
				}
			}
		}
		if (fromRoot && this.MatchesName(segment)) {
			found = this;
		}
		if (path.I() && found != null) {
			return found.Select(path, false);
		}
		return found;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool MatchesName(string name) {
		// An empty step or '*' matches any node; other names are compared without regard to case.
		if (name.Length == 0 || name.Equals("*")) return true;
		return TextHelper.EqualsIgnoreCase(this.name, name);
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	private static bool IsNumeric(string text) {
		int i = 0;
		while (i < text.Length) {
			if (!char.IsDigit(text[i])) return false;
			i++;
		}
		return true;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	private static int ParseNumber(string text) {
		int result = 0;
		for (int i = 0; i < text.Length; i++) {
			result = (result * 10) + (text[i] - '0');
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public void AppendChild(DomNode child) {
		child.parent = this;
		this.InsertAfter(this.lastChild, child);
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	private void InsertAfter(DomNode after, DomNode node) {
		DomNode next;
		this.childCount++;
		if (this.firstChild != null && this.lastChild != null && after != null) {
			next = after.nextSibling;
			after.nextSibling = node;
			node.previousSibling = after;
			node.nextSibling = next;
			if (next == null) {
				this.lastChild = node;
			}
		} else {
			this.InsertFirst(node);
		}
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	private void InsertFirst(DomNode node) {
		DomNode first = this.firstChild;
		if (first == null) {
			this.lastChild = this.firstChild = node;
			node.nextSibling = node.previousSibling = null;
		} else {
			node.nextSibling = this.firstChild;
			this.firstChild.previousSibling = node;
			this.firstChild = node;
		}
	}


	[MethodImpl(MethodImplOptions.Synchronized)]
	public string GetText() { return this.textBuffer.K(); }
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void SetText(string text) { this.textBuffer.w(0); this.textBuffer.A(text); }

	/// <summary>
	/// The copy still shares parent, sibling and child links with the original but gets its own
	/// text buffer holding the current text.
	/// </summary>
	public override object Clone() {
		DomNode copy = (DomNode)MemberwiseClone();
		copy.textBuffer = new RequestBuilder();
		copy.textBuffer.A(this.GetText());
		return copy;
	}

}
}
