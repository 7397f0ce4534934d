/*
 * Describes a message shown on an error or notice page: title, body, type, layout, link targets
 * and source details. The constructor defaults it to an error with the localized error title, the
 * app layout and an empty link map. EncodeSpecialChar rewrites Spanish accented letters and
 * punctuation as HTML named entities when the current culture's language is Spanish, and otherwise
 * leaves the text untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ELVODEX
{
    public class Notification
    {
        public Notification()
        {
            Type = NotificationTypeEnum.Error;
            Title = Resources.MiscLabels.Error;
            Layout = LayoutEnum.App;
            // Starts empty so code that looks up placeholders in Links can do so without a null
            // check.
            Links = new Dictionary<string, string>();
        }

        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationTypeEnum Type { get; set; }

        public LayoutEnum Layout { get; set; }

        public int NewId { get; set; }

        public Dictionary<string, string> Links { get; set; }

        public FenneNix.ErrorCodeEnum ErrorCode { get; set; }

        public string AdditionalMessage { get; set; }

        public string SourceUrl { get; set; }
        public string SourcePath { get; set; }


        public void EncodeSpecialChar()
        {
            
            // Only Spanish cultures, such as es-ES or es-MX, trigger the rewriting.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "es")
            {
                var encode = new Dictionary<string, object>();
                encode.Add("Á", "&Aacute;");
                encode.Add("É", "&Eacute;");
                encode.Add("Í", "&Iacute;");
                encode.Add("Ó", "&Oacute;");
                encode.Add("Ñ", "&Ntilde;");
                encode.Add("Ú", "&Uacute;");
                encode.Add("Ü", "&Uuml;");
                encode.Add("¡", "&iexcl;");
                encode.Add("¿", "&iquest;");
                encode.Add("á", "&aacute;");
                encode.Add("é", "&eacute;");
                encode.Add("í", "&iacute;");
                encode.Add("ó", "&oacute;");
                encode.Add("ñ", "&ntilde;");
                encode.Add("ú", "&uacute;");
                encode.Add("ü", "&uuml;");
                encode.Add("ª", "&ordf;");
                encode.Add("º", "&ordm;");

                for (var i = 1; i < 3; i++)
                {
                    string msg = string.Empty;
                    if (i == 0)
                    {
                        msg = this.Title;
                    }
                    else
                    {
                        msg = this.Message;
                    }

                    foreach (KeyValuePair<string, object> entry in encode)
                    {
                        // The text being rewritten must not be null, since Replace is called on
                        // it. Each character maps to plain ASCII, so a second pass over encoded
                        // text changes nothing; "Año" becomes "A&ntilde;o".
                        msg = msg.Replace(entry.Key, entry.Value.ToString());
                    }

                    if (i == 0)
                    {
                        this.Title = msg;
                    }
                    else
                    {
                        this.Message = msg;
                    }
                }
            }
        }
    }
}
