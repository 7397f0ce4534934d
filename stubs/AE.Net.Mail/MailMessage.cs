// STAND-IN for AE.Net.Mail (not served by NuGet). 002's e-mail integration (EmailIntUtil.BuildMessage) builds a
// MailMessage (From, To, Cc, Bcc, Subject, Body, Date, Attachments) and writes it with Save as RFC 2822 / MIME text,
// which it hands to the Gmail API as the raw message. This keeps those members and writes the MIME text for real:
// headers (non-ASCII as RFC 2047 encoded words), the body as UTF-8 base64 (HTML when it holds markup, else plain
// text) and every attachment as a base64 part of a multipart/mixed message.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace AE.Net.Mail
{
    /// <summary>An attachment: its bytes, MIME type and file name.</summary>
    public class Attachment
    {
        public Attachment(byte[] data, string contentType, string name, bool onlyHeaders)
        {
            Data = data ?? new byte[0];
            ContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
            Filename = name;
            OnlyHeaders = onlyHeaders;
        }

        public byte[] Data { get; private set; }
        public string ContentType { get; private set; }
        public string Filename { get; private set; }
        /// <summary>Only the part's headers are written (the content is left out).</summary>
        public bool OnlyHeaders { get; private set; }
    }

    /// <summary>An e-mail message that writes itself as MIME text.</summary>
    public class MailMessage
    {
        public MailMessage()
        {
            To = new List<MailAddress>();
            Cc = new List<MailAddress>();
            Bcc = new List<MailAddress>();
            Attachments = new List<Attachment>();
            Date = DateTime.Now;
        }

        public MailAddress From { get; set; }
        public ICollection<MailAddress> To { get; private set; }
        public ICollection<MailAddress> Cc { get; private set; }
        public ICollection<MailAddress> Bcc { get; private set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime Date { get; set; }
        public ICollection<Attachment> Attachments { get; private set; }

        /// <summary>Writes the message as RFC 2822 / MIME text.</summary>
        public void Save(TextWriter txt)
        {
            txt.Write("Date: " + Date.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + Date.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "") + "\r\n");
            if (From != null) txt.Write("From: " + FormatAddress(From) + "\r\n");
            WriteAddresses(txt, "To", To);
            WriteAddresses(txt, "Cc", Cc);
            WriteAddresses(txt, "Bcc", Bcc);
            txt.Write("Subject: " + EncodeWord(Subject ?? "") + "\r\n");
            txt.Write("MIME-Version: 1.0\r\n");

            string bodyType = LooksLikeHtml(Body) ? "text/html" : "text/plain";
            if (Attachments.Count == 0)
            {
                WriteBodyPart(txt, bodyType);
                return;
            }

            string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
            txt.Write("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");
            txt.Write("--" + boundary + "\r\n");
            WriteBodyPart(txt, bodyType);
            foreach (var att in Attachments)
            {
                txt.Write("--" + boundary + "\r\n");
                string name = EncodeWord(att.Filename ?? "attachment");
                txt.Write("Content-Type: " + att.ContentType + "; name=\"" + name + "\"\r\n");
                txt.Write("Content-Disposition: attachment; filename=\"" + name + "\"\r\n");
                txt.Write("Content-Transfer-Encoding: base64\r\n\r\n");
                if (!att.OnlyHeaders)
                    WriteBase64(txt, att.Data);
                txt.Write("\r\n");
            }
            txt.Write("--" + boundary + "--\r\n");
        }

        private void WriteBodyPart(TextWriter txt, string bodyType)
        {
            txt.Write("Content-Type: " + bodyType + "; charset=utf-8\r\n");
            txt.Write("Content-Transfer-Encoding: base64\r\n\r\n");
            WriteBase64(txt, Encoding.UTF8.GetBytes(Body ?? ""));
            txt.Write("\r\n");
        }

        private static void WriteAddresses(TextWriter txt, string header, ICollection<MailAddress> list)
        {
            if (list.Count > 0)
                txt.Write(header + ": " + string.Join(", ", list.Select(FormatAddress)) + "\r\n");
        }

        private static string FormatAddress(MailAddress address)
        {
            return string.IsNullOrEmpty(address.DisplayName) ? address.Address : EncodeWord(address.DisplayName) + " <" + address.Address + ">";
        }

        /// <summary>RFC 2047 encoded word for text that is not plain ASCII.</summary>
        private static string EncodeWord(string text)
        {
            return text.All(c => c >= 32 && c < 127) ? text : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "?=";
        }

        private static bool LooksLikeHtml(string body)
        {
            return !string.IsNullOrEmpty(body) && Regex.IsMatch(body, @"<\s*(html|body|p|div|br|span|table|a|b|i|strong|em|ul|ol|li|h[1-6])\b", RegexOptions.IgnoreCase);
        }

        private static void WriteBase64(TextWriter txt, byte[] data)
        {
            string b64 = Convert.ToBase64String(data);
            for (int i = 0; i < b64.Length; i += 76)
                txt.Write(b64.Substring(i, Math.Min(76, b64.Length - i)) + "\r\n");
        }
    }
}
