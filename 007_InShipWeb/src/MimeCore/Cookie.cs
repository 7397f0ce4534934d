/*
 * Holds one cookie built from header-style text. Parse takes the name and value from the first
 * parsed field and gets expires, domain, path and the secure flag from lookups on the field list;
 * the parameterless constructor gives an all-empty cookie marked as default. Two cookies are equal
 * when name, domain and path match, and a plain string is compared with the name alone.
 */
using System;
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;

namespace MimeCore {
internal sealed class Cookie : MimeEntity {

	private string domain;
	private string expires;
	private string name;
	private string path;
	private bool secure;
	private string value;
	private bool isDefault = false;

	/// <summary>
	/// Otherwise returns null; a parsed cookie always has isDefault false.
	/// </summary>
	public static Cookie Parse(string text) {
		ObjectList fields = HeaderField.MM(text);
		if (fields.H() > 0) {
			HeaderField first = (HeaderField)fields.w(0);
			string cookieName = first.A();
			string cookieValue = first.S();
			string cookieExpires = HeaderField.C(fields, "expires");
			string cookieDomain = HeaderField.C(fields, "domain");
			string cookiePath = HeaderField.C(fields, "path");
			bool cookieSecure = HeaderField.x(fields, "secure");
			return new Cookie(cookieName, cookieValue, cookieExpires, cookieDomain, cookiePath, cookieSecure, false);
		}
		return null;
	}

	public Cookie() : this("", "", "", "", "", false, true)  { }

	public Cookie(string name, string value, string expires, string domain, string path, bool secure, bool isDefault) {
		this.name = name;
		this.value = value;
		this.expires = expires;
		this.domain = domain;
		this.path = path;
		this.secure = secure;
		this.isDefault = isDefault;
	}


	public string GetName() { return this.name; }
	public string GetValue() { return this.value; }
	public string GetExpires() { return this.expires; }
	public string GetDomain() { return this.domain; }
	public string GetPath() { return this.path; }
	public bool IsSecure() { return secure; }
	public bool IsDefault() { return isDefault; }

	/// <summary>
	/// The value takes no part in this comparison, so cookies that differ only in value compare
	/// equal.
	/// </summary>
	public override bool Equals(object other) {
		if (!(other is string)) {
			if (other is Cookie) {
				Cookie cookie = (Cookie)other;
				return this.name.Equals(cookie.name) && this.domain.Equals(cookie.domain) && this.path.Equals(cookie.path);
			}
			return base.Equals(other);
		}
		return this.name.Equals(other);
	}

	public override int GetHashCode() { return base.GetHashCode(); }

	public override string ToString() {
		return this.name + "=" + this.value;
	}

	/// <summary>
	/// This is a shallow copy, but the fields are strings and a bool, so the copy shares nothing
	/// that can change.
	/// </summary>
	public override object Clone() {
		return MemberwiseClone();
	}
}

}
