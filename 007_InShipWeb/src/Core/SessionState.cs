// Own support type of the USPS engines (missing from the tree): reads values from a reply document by path, with
// "%i" placeholders filled by 0-based indexes (written 1-based into the path). A missing path reads as "".
namespace MimeCore {
  using System;
  using System.Text;

  internal sealed class SessionState {
    public SessionState() { }

    private static string Fill(string path, params int[] indexes) {
      StringBuilder sb = new StringBuilder();
      int next = 0;
      for (int i = 0; i < path.Length; i++) {
        if (path[i] == '%' && i + 1 < path.Length && path[i + 1] == 'i') {
          sb.Append(next < indexes.Length ? (indexes[next] + 1).ToString() : "1");
          next++; i++;
        } else sb.Append(path[i]);
      }
      return sb.ToString();
    }

    private static string Read(HttpSession session, string path) {
      if (session == null || !session.LK(path)) return "";
      session.LT(path);
      return session.Lb();
    }

    public string Eq(HttpSession session, string path) { return Read(session, path); }
    public string K(HttpSession session, string path, int index) { return Read(session, Fill(path, index)); }
    public string y(HttpSession session, string path, int index, int subIndex) { return Read(session, Fill(path, index, subIndex)); }
    // value of name below path; an empty path means the document's root element
    public string n(HttpSession session, string path, string name) {
      if (string.IsNullOrEmpty(path) && session != null) path = session.GetRootPath();
      return Read(session, FlagValues.Join(path, name));
    }
  }
}
