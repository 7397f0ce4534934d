/*
 * Exception type whose constructor forwards a numeric code and message to EngineException
 * unchanged.
 */
namespace MimeCore {
    internal sealed class RecordEntry : EngineException {
        public RecordEntry(int code, string message)
            : base(code, message) {
        }
    }
}
