/*
 * Holds one markup attribute by local name, namespace URI, prefix and value, and renders it as
 * name="value" text.
 */
using System;
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace MimeCore {
internal sealed class MarkupAttribute : MimeEntity {

	internal String LocalName;
	internal String NamespaceUri;
	internal String Prefix;
	internal String Value;

	public MarkupAttribute(String localName, String namespaceUri, String prefix, String value) {
		this.LocalName= localName;
		this.NamespaceUri= namespaceUri;
		this.Prefix= prefix;
		this.Value= value;
	}

	public MarkupAttribute() {
		this.LocalName = "";
		this.NamespaceUri = "";
		this.Prefix = "";
		this.Value = "";
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public String GetLocalName() { return this.LocalName; }
	[MethodImpl(MethodImplOptions.Synchronized)]
	public String GetNamespaceUri() { return this.NamespaceUri; }
	[MethodImpl(MethodImplOptions.Synchronized)]
	public String GetPrefix() { return this.Prefix; }
	[MethodImpl(MethodImplOptions.Synchronized)]
	public String GetValue() { return this.Value; }

	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool MatchesName(String name) {
		if (name.IndexOf(":") > 0) {
			return name.Equals(this.Prefix+":"+this.LocalName);
		} 
		return name.Equals(this.LocalName);
	}

	/// <summary>
	/// Namespace URI and local name decide; prefix and value are ignored. A string goes through
	/// MatchesName.
	/// </summary>
	public override bool Equals(object other) {
		if (!(other is string)) {
			if (other is MarkupAttribute) {
				MarkupAttribute attribute = (MarkupAttribute)other;
				return this.NamespaceUri.Equals(attribute.NamespaceUri) && this.LocalName.Equals(attribute.LocalName);
			}
			return base.Equals(other);
		}
		return this.MatchesName((string)other);
	}

	public override int GetHashCode() { return base.GetHashCode(); }

	public override string ToString() {
		RequestBuilder result = new RequestBuilder();
		if (this.Prefix.Length > 0) {
			result.A(this.Prefix+":");
		}
		// A double quote after the first character switches to single quotes: prefix x, name id
		// and value a"b give x:id='a"b'.
		char quote = this.Value.IndexOf("\"") > 0 ? '\'' : '\"';
		result.A(LocalName+"="+quote+this.Value+quote);
		return result.K();
	}

	public override object Clone() {
		return MemberwiseClone();
	}
}
}
