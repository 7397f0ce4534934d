/*
 * Holds the integer container kinds the JSON parser opens, so each closing bracket can be checked
 * against the last one opened.
 */
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace MimeCore {
internal sealed class NestingStack {

private ObjectList items = null;

public NestingStack() {
	this.items = new ObjectList();
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void Reset() {
	this.items.Clear();
}

[MethodImpl(MethodImplOptions.Synchronized)]
public void Push(int kind) {
	this.items.Add(kind);
}

[MethodImpl(MethodImplOptions.Synchronized)]
public int Pop() {
   	int kind = this.Peek();
	this.items.MM(this.items.H()-1);
	return kind;
}

[MethodImpl(MethodImplOptions.Synchronized)]
public int Peek() {
	return (int)this.items.d();
}

[MethodImpl(MethodImplOptions.Synchronized)]
public int Count() {
	return this.items.H();
}

}

}
