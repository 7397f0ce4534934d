/*
 * Turns a current amount into a whole percentage of Total: 150 of 400 gives 37. It keeps the last
 * result, which stays -1 until both values are positive.
 */
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace MimeCore {
internal sealed class ProgressTracker {

internal long Total = 0;
private int percent = -1;

[MethodImpl(MethodImplOptions.Synchronized)]
internal int ComputePercent(long current) {
	if (!(this.Total <= 0 || current <= 0)) {
		this.percent = (int)((100 * current) / this.Total);
	}
	return this.percent;
}

}
}
