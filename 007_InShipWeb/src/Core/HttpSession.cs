// Own support type of the engine (missing from the tree): the XML reply document and a cursor over it, moved with
// IPWorks-style paths: "/Envelope/Body/RateReply" (from the root), "Name", "Name[2]", "[3]" (3rd child), "..".
// Names match an element's local name or its prefixed name. A path that does not exist throws EngineException.
namespace MimeCore {
  using System;
  using System.Globalization;
  using System.Xml;

  internal class HttpSession {
    private XmlDocument doc;
    private XmlElement current;
    private bool buildDom = true;
    private bool validate = true;
    private object owner;
    private object context;

    public HttpSession(object owner, object context) { this.owner = owner; this.context = context; }

    // reset: no document loaded
    public void EZ() { doc = null; current = null; }
    public void LO() { EZ(); }
    public void Reset() { EZ(); }
    // the document loaded from a reply text
    public void WriteString(string xml) { LI(xml); }
    // keep the text of the document (for GetSelectedSource)
    private bool cacheContent = true;
    public bool GetCacheContent() { return cacheContent; }
    public void SetCacheContent(bool value) { cacheContent = value; }
    // the namespaces declared on the element at the cursor
    public ObjectList GetNamespaceList() {
      ObjectList list = new ObjectList();
      foreach (XmlAttribute a in Cur().Attributes)
        if (a.Prefix == "xmlns" || a.Name == "xmlns") list.Add(new MarkupAttribute(a.Prefix == "xmlns" ? a.LocalName : "", a.Value, a.Prefix, a.Value));
      return list;
    }
    public ObjectList GetAttributeList() { return LM(); }
    // the child elements of the element at the cursor
    public ObjectList GetChildNodes() {
      ObjectList list = new ObjectList();
      foreach (XmlNode c in Cur().ChildNodes) {
        XmlElement e = c as XmlElement;
        if (e == null) continue;
        XmlElementNode node = new XmlElementNode(null, e.NamespaceURI, e.LocalName, e.Prefix, "", new ObjectList(), new ObjectList(), 0, 0);
        node.SetText(e.InnerText);
        list.Add(node);
      }
      return list;
    }
    public void Ld(bool value) { buildDom = value; }
    public void SetBuildDom(bool value) { buildDom = value; }
    public bool GetBuildDom() { return buildDom; }
    public void LH(bool value) { validate = value; }
    public void SetValidate(bool value) { validate = value; }
    public bool GetValidate() { return validate; }

    // parses a reply document; the cursor goes to the root element
    public void LI(string xml) {
      EZ();
      if (string.IsNullOrEmpty(xml)) return;
      XmlDocument d = new XmlDocument();
      try { d.LoadXml(StripLeadingGarbage(xml)); }
      catch (XmlException ex) { throw new EngineException(ex, 101, "Invalid XML: " + ex.Message); }
      doc = d;
      current = d.DocumentElement;
    }
    public void Parse(string xml) { LI(xml); }

    private static string StripLeadingGarbage(string xml) {
      int i = xml.IndexOf('<');
      return i > 0 ? xml.Substring(i) : xml;
    }

    private static bool NameMatches(XmlNode n, string name) {
      return n.NodeType == XmlNodeType.Element && (n.LocalName == name || n.Name == name);
    }

    private static XmlElement ChildAt(XmlElement parent, string name, int position) {
      int k = 0;
      foreach (XmlNode c in parent.ChildNodes) {
        if (c.NodeType != XmlNodeType.Element) continue;
        if (name.Length > 0 && !NameMatches(c, name)) continue;
        k++;
        if (k == position) return (XmlElement)c;
      }
      return null;
    }

    // resolves a path from the cursor (or from the root for "/..."); null when it does not exist
    private XmlElement Resolve(string path) {
      if (doc == null || doc.DocumentElement == null) return null;
      XmlElement node = current;
      string[] parts = (path ?? "").Split('/');
      int start = 0;
      if (path != null && path.StartsWith("/")) {
        node = null;
        start = 1;
      }
      for (int i = start; i < parts.Length; i++) {
        string seg = parts[i].Trim();
        if (seg.Length == 0 || seg == ".") continue;
        if (seg == "..") {
          if (node == null) return null;
          node = node.ParentNode as XmlElement;
          if (node == null) return null;
          continue;
        }
        string name = seg;
        int position = 1;
        int lb = seg.IndexOf('[');
        if (lb >= 0 && seg.EndsWith("]")) {
          name = seg.Substring(0, lb);
          if (!int.TryParse(seg.Substring(lb + 1, seg.Length - lb - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out position)) return null;
        }
        if (node == null) {
          XmlElement root = doc.DocumentElement;
          if (position != 1 || (name.Length > 0 && !NameMatches(root, name))) return null;
          node = root;
          continue;
        }
        node = ChildAt(node, name, position);
        if (node == null) return null;
      }
      return node ?? doc.DocumentElement;
    }

    // moves the cursor
    public void LT(string path) {
      XmlElement n = Resolve(path);
      if (n == null) throw new EngineException(102, "XPath not found: " + path);
      current = n;
    }
    public void SelectPath(string path) { LT(path); }
    public void Write(string path) { LT(path); }
    public void SelectOrThrow(string path) { LT(path); }
    // path exists
    public bool LK(string path) { return Resolve(path) != null; }
    public bool HasPath(string path) { return LK(path); }
    public bool HasNode(string path) { return LK(path); }

    private XmlElement Cur() {
      if (current == null) throw new EngineException(102, "No XML document loaded.");
      return current;
    }
    // text of the element at the cursor
    public string Lb() { return Cur().InnerText; }
    public string GetValue() { return Lb(); }
    public string NodeText() { return Lb(); }
    public string GetSelectedText() { return Lb(); }
    // names of the element at the cursor
    public string Lr() { return Cur().LocalName; }
    public string GetElementName() { return Lr(); }
    public string GetSelectedName() { return Lr(); }
    public string Lq() { return Cur().Name; }
    public string GetSelectedPrefix() { return Cur().Prefix; }
    public string GetSelectedNamespace() { return Cur().NamespaceURI; }
    public string GetSelectedParentName() { XmlElement p = Cur().ParentNode as XmlElement; return p == null ? "" : p.LocalName; }
    // number of child elements at the cursor
    public int LH() { int k = 0; foreach (XmlNode c in Cur().ChildNodes) if (c.NodeType == XmlNodeType.Element) k++; return k; }
    public int GetChildCount() { return LH(); }
    // the element at the cursor as XML text
    public string GetSelectedSource() { return Cur().OuterXml; }
    public XmlElement GetSelectedNode() { return Cur(); }
    // the attributes of the element at the cursor
    public ObjectList LM() {
      ObjectList list = new ObjectList();
      foreach (XmlAttribute a in Cur().Attributes) list.Add(new MarkupAttribute(a.LocalName, a.NamespaceURI, a.Prefix, a.Value));
      return list;
    }
    // the whole document as text
    public string Lu() { return doc == null ? "" : doc.OuterXml; }
    // "/root" of the loaded document ("" when none)
    public string GetRootPath() { return doc == null || doc.DocumentElement == null ? "" : "/" + doc.DocumentElement.LocalName; }
    public string GetCurrentPath() {
      if (current == null) return "";
      string p = ""; XmlNode n = current;
      while (n is XmlElement) { p = "/" + n.LocalName + p; n = n.ParentNode; }
      return p;
    }
    // attributes of the element at the cursor
    public string AttributeName(int i) { return Cur().Attributes[i].LocalName; }
    public string AttributeValue(int i) { return Cur().Attributes[i].Value; }
    public string Lq(string attribute) { return GetAttributeValue(attribute); }
    public string GetAttributeValue(string name) { XmlAttribute a = Cur().Attributes[name]; return a == null ? "" : a.Value; }
    public void Dispose() { EZ(); }
  }
}
