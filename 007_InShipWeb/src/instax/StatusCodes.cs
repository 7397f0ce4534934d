using MimeCore;
namespace MimeCore {
	internal sealed class StatusCodes : ClientBase {
		static StatusCodes() {
			G = 0;
			M = 1;
			E = 2;
		}
	}
}
