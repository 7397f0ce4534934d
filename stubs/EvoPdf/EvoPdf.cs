// STAND-IN for EvoPdf (commercial HTML-to-PDF renderer, not served by any package registry). It is not a renderer:
// it holds only the members ELVODEX's TemplateProcessorModel (DrawFooter, DrawWaterMark) calls, and writes a plain
// PDF 1.4 whose pages carry the HTML's text (tags stripped), the footer's text and line elements and the templates'
// text, so that the form printing code runs and hands back a readable PDF.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace EvoPdf
{
    public enum HorizontalTextAlign { Left, Center, Right, Justify }

    public class PdfPageSize
    {
        public static readonly PdfPageSize A4 = new PdfPageSize(595, 842);
        public static readonly PdfPageSize Letter = new PdfPageSize(612, 792);

        public PdfPageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
    }

    public abstract class PageElement
    {
        public Color ForeColor { get; set; } = Color.Black;

        /// <summary>Text lines the element puts on a page (empty for graphics).</summary>
        internal abstract IEnumerable<string> Lines(int pageNumber, int pageCount);
    }

    public class HtmlToPdfElement : PageElement
    {
        private readonly string _html;

        /// <summary>An element rendering the page at a URL or file path.</summary>
        public HtmlToPdfElement(string url)
        {
            Url = url;
        }

        /// <summary>An element rendering an HTML string; relative links resolve against baseUrl.</summary>
        public HtmlToPdfElement(string html, string baseUrl)
        {
            _html = html;
            Url = baseUrl;
        }

        public string Url { get; private set; }
        public bool FitHeight { get; set; }
        public int HtmlViewerWidth { get; set; } = 1024;
        public int HtmlViewerHeight { get; set; }

        internal override IEnumerable<string> Lines(int pageNumber, int pageCount)
        {
            string html = _html;
            if (html == null && Url != null && File.Exists(Url))
                html = File.ReadAllText(Url);
            return HtmlText.ToLines(html);
        }
    }

    public class TextElement : PageElement
    {
        public TextElement(float x, float y, string text, Font font)
        {
            X = x;
            Y = y;
            Text = text;
            Font = font;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public string Text { get; set; }
        public Font Font { get; set; }
        public HorizontalTextAlign TextAlign { get; set; }
        public bool EmbedSysFont { get; set; }

        internal override IEnumerable<string> Lines(int pageNumber, int pageCount)
        {
            // EvoPdf's page number tokens: &p; = this page, &P; = page count
            yield return (Text ?? "").Replace("&p;", pageNumber.ToString()).Replace("&P;", pageCount.ToString());
        }
    }

    public class LineElement : PageElement
    {
        public LineElement(float x1, float y1, float x2, float y2)
        {
            X1 = x1; Y1 = y1; X2 = x2; Y2 = y2;
        }

        public float X1 { get; set; }
        public float Y1 { get; set; }
        public float X2 { get; set; }
        public float Y2 { get; set; }

        internal override IEnumerable<string> Lines(int pageNumber, int pageCount)
        {
            return new string[0];
        }
    }

    public class PdfDocumentOptions
    {
        public PdfPageSize PdfPageSize { get; set; } = PdfPageSize.A4;
        public float LeftMargin { get; set; } = 36;
        public float RightMargin { get; set; } = 36;
        public float TopMargin { get; set; } = 36;
        public float BottomMargin { get; set; } = 36;
        public bool ShowFooter { get; set; }
        public float BottomSpacing { get; set; }
    }

    public class PdfFooterOptions
    {
        internal readonly List<PageElement> Elements = new List<PageElement>();
        public float FooterHeight { get; set; }
        public Color FooterBackColor { get; set; } = Color.White;

        public void AddElement(PageElement element)
        {
            Elements.Add(element);
        }
    }

    public class HtmlToPdfConverter
    {
        public PdfDocumentOptions PdfDocumentOptions { get; } = new PdfDocumentOptions();
        public PdfFooterOptions PdfFooterOptions { get; } = new PdfFooterOptions();

        /// <summary>Lays the HTML's text out on pages of the configured size.</summary>
        public Document ConvertHtmlToPdfDocumentObject(string html, string baseUrl)
        {
            var options = PdfDocumentOptions;
            var doc = new Document(options.PdfPageSize);
            if (options.ShowFooter)
                doc.Footer = PdfFooterOptions;
            float usable = options.PdfPageSize.Height - options.TopMargin - options.BottomMargin - (options.ShowFooter ? PdfFooterOptions.FooterHeight : 0);
            int perPage = Math.Max(1, (int)(usable / Document.LineHeight));
            var lines = new List<string>(HtmlText.ToLines(html));
            for (int i = 0; i == 0 || i < lines.Count; i += perPage)
            {
                var page = doc.AddPage(options.LeftMargin, options.TopMargin);
                page.Lines.AddRange(lines.GetRange(i, Math.Min(perPage, Math.Max(0, lines.Count - i))));
            }
            return doc;
        }
    }

    public class PdfPage
    {
        internal readonly List<string> Lines = new List<string>();
        internal float Left, Top;
        public RectangleF ClientRectangle { get; internal set; }
    }

    public class Template
    {
        internal readonly List<PageElement> Elements = new List<PageElement>();

        internal Template(RectangleF bounds)
        {
            Bounds = bounds;
        }

        public RectangleF Bounds { get; private set; }

        public void AddElement(PageElement element)
        {
            Elements.Add(element);
        }
    }

    public class Document
    {
        internal const float LineHeight = 12;
        private readonly PdfPageSize _size;
        private readonly List<Template> _templates = new List<Template>();
        internal PdfFooterOptions Footer;

        public Document() : this(PdfPageSize.A4)
        {
        }

        internal Document(PdfPageSize size)
        {
            _size = size;
            Pages = new List<PdfPage>();
        }

        public List<PdfPage> Pages { get; private set; }

        internal PdfPage AddPage(float left, float top)
        {
            var page = new PdfPage { Left = left, Top = top, ClientRectangle = new RectangleF(0, 0, _size.Width - 2 * left, _size.Height - 2 * top) };
            Pages.Add(page);
            return page;
        }

        /// <summary>A template repeated on every page at the given place (watermarks).</summary>
        public Template AddTemplate(RectangleF bounds)
        {
            var template = new Template(bounds);
            _templates.Add(template);
            return template;
        }

        /// <summary>Writes the document as PDF 1.4 (Helvetica text).</summary>
        public byte[] Save()
        {
            var objects = new List<string>();
            int pageCount = Pages.Count;
            var kids = new StringBuilder();
            for (int i = 0; i < pageCount; i++)
                kids.AppendFormat("{0} 0 R ", 4 + 2 * i);
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids.ToString().Trim(), pageCount));
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            for (int i = 0; i < pageCount; i++)
            {
                string content = PageContent(Pages[i], i + 1, pageCount);
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>",
                    _size.Width, _size.Height, 5 + 2 * i));
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", Encoding.GetEncoding(28591).GetByteCount(content), content));
            }

            var latin1 = Encoding.GetEncoding(28591);
            using (var ms = new MemoryStream())
            {
                var offsets = new List<long>();
                Action<string> write = s => { var b = latin1.GetBytes(s); ms.Write(b, 0, b.Length); };
                write("%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(ms.Position);
                    write(string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]));
                }
                long xref = ms.Position;
                write(string.Format("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1));
                foreach (long o in offsets)
                    write(o.ToString("0000000000") + " 00000 n \n");
                write(string.Format("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref));
                return ms.ToArray();
            }
        }

        public void Close()
        {
            Pages.Clear();
            _templates.Clear();
        }

        private string PageContent(PdfPage page, int number, int count)
        {
            var sb = new StringBuilder();
            float y = _size.Height - page.Top;
            foreach (string line in page.Lines)
            {
                y -= LineHeight;
                Text(sb, page.Left, y, 10, line);
            }
            foreach (var template in _templates)
            {
                float ty = _size.Height - template.Bounds.Top;
                foreach (var element in template.Elements)
                    foreach (string line in element.Lines(number, count))
                    {
                        ty -= LineHeight;
                        Text(sb, template.Bounds.Left, ty, 10, line);
                    }
            }
            if (Footer != null)
            {
                float fy = page.Top + Footer.FooterHeight;
                foreach (var element in Footer.Elements)
                {
                    var line = element as LineElement;
                    if (line != null)
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} m {2} {3} l S\n", page.Left + line.X1, fy - line.Y1, page.Left + line.X2, fy - line.Y2);
                    var text = element as TextElement;
                    foreach (string l in element.Lines(number, count))
                        Text(sb, page.Left + (text != null ? text.X : 0), fy - (text != null ? text.Y : 0) - LineHeight, 8, l);
                }
            }
            return sb.ToString();
        }

        private static void Text(StringBuilder sb, float x, float y, int size, string text)
        {
            string escaped = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            sb.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} {2} Td ({3}) Tj ET\n", size, x, y, escaped);
        }
    }

    internal static class HtmlText
    {
        /// <summary>The visible text of an HTML fragment, one entry per block (tags, scripts and styles dropped).</summary>
        internal static IEnumerable<string> ToLines(string html)
        {
            if (string.IsNullOrEmpty(html))
                yield break;
            string text = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/p|/div|/tr|/h[1-6]|/li|/table)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]>", " ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", ""));
            foreach (string line in text.Split('\n'))
            {
                string l = Regex.Replace(line, @"\s+", " ").Trim();
                if (l.Length > 0)
                    yield return l;
            }
        }
    }
}
