using MimeCore;
namespace MimeCore {
	internal sealed class CompressionTypes : ClientBase {
		static CompressionTypes() {
			Deflate = 0;
			None = 1;
			Gzip = 2;
		}
	}
}
