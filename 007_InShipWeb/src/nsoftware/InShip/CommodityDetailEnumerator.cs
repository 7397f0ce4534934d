/*
 * Steps through an untyped enumerator and hands back each element as a CommodityDetail, using the
 * wrap delegate given by the list; null elements stay null.
 */
using MimeCore;

namespace nsoftware.InShip {
  public class CommodityDetailEnumerator: System.Collections.Generic.IEnumerator<CommodityDetail> {

    private WrapFunc Wrap;
    private System.Collections.IEnumerator m_Enumerator = null;

    internal CommodityDetailEnumerator(System.Collections.IEnumerator enumerator, WrapFunc wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      return o == null ? null : Wrap(o);
    }

    /// <summary>
    /// Wraps afresh on every access, so repeated reads of Current return distinct wrapper objects.
    /// </summary>
    public CommodityDetail Current { get { return (CommodityDetail)WrapHelper(m_Enumerator.Current); } }
    object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

    public bool MoveNext() { return m_Enumerator.MoveNext(); }
    public void Reset() { m_Enumerator.Reset(); }
    /// <summary>
    /// Clears the inner enumerator, after which MoveNext, Reset and Current throw
    /// NullReferenceException.
    /// </summary>
    public void Dispose() { m_Enumerator = null; }
  }
}
