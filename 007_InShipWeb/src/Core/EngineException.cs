// Own support type of the engine (missing from the tree): the error every engine throws (code + text); the components
// turn it into their public InShip*Exception.
namespace MimeCore {
  using System;

  internal class EngineException : Exception {
    private int code;
    private string text;

    public EngineException(int code, string message) : base(message) { this.code = code; this.text = message ?? ""; }
    public EngineException(Exception inner, int code, string message) : base(message, inner) { this.code = code; this.text = message ?? ""; }
    public EngineException(string message) : this(-1, message) { }
    public EngineException(EngineException other) : this(other, other.code, other.text) { }
    public EngineException(Exception inner) : this(inner, inner is EngineException ? ((EngineException)inner).code : -1, inner.Message) { }

    public int v() { return code; }
    public int GetCode() { return code; }
    public int GetErrorCode() { return code; }
    public int Code { get { return code; } }
    public string y() { return text; }
    public string GetDescription() { return text; }
    public string GetMessage() { return text; }
    public string GetMessageText() { return text; }

    // wraps any exception as an EngineException
    public static EngineException A(Exception ex) {
      EngineException e = ex as EngineException;
      return e != null ? e : new EngineException(ex, -1, ex.Message);
    }
  }
}
