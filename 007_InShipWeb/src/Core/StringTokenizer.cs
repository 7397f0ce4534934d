// Own support types (missing from the tree): a text tokenizer (I(text, delimiters) starts, EP() has more, Ew() next)
// and the enumerator the public list classes hand out (wraps each engine record in its public class).
namespace MimeCore {
  using System;
  using System.Collections;

  internal sealed class StringTokenizer {
    private string[] tokens = new string[0];
    private int next;

    public StringTokenizer() { }
    public void I(string text, string delimiters) {
      tokens = (text ?? "").Split((delimiters ?? " ").ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      next = 0;
    }
    public bool EP() { return next < tokens.Length; }
    public string Ew() { return next < tokens.Length ? tokens[next++] : ""; }
  }

  internal sealed class WrappingEnumerator : IEnumerator {
    private IEnumerator inner;
    private WrapFunc wrap;
    public WrappingEnumerator(IEnumerator inner, WrapFunc wrap) { this.inner = inner; this.wrap = wrap; }
    public object Current { get { return wrap(inner.Current); } }
    public bool MoveNext() { return inner.MoveNext(); }
    public void Reset() { inner.Reset(); }
  }
}
