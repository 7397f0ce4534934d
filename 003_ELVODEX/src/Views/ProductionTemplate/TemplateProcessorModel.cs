/*
 * Helpers for a partial template-processing page model that builds inline CSS for label templates
 * and decides whether a label design belongs to a document type. GenerateStyleLabel and
 * ConvertPxToInt deal with pixel values. GetCss and CleanUp read two stylesheet files and flatten
 * them into one comment-free, single-line string. GenerateBarcodeId draws random letters from the
 * shared random field. IsNotDoc matches a label's design type against the session's transaction
 * types.
 */
using FenneNix;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        /// <summary>
        /// Returns exactly two strings: element 0 holds size and font rules, element 1 holds
        /// top/left positioning. Each is empty when its source is null, so a caller can apply them
        /// separately. For example, Size 100x50 gives "width:100px; height:50px ;".
        /// </summary>
        private List<string> GenerateStyleLabel(LabelTemplateDesign design)
        {
            string styleCss = string.Empty;
            if(design.Size != null)
            {
                styleCss += "width:" + design.Size.Width + "px; height:" + design.Size.Height + "px ;";
            }
            if(design.Font != null)
            {
                if(design.Font.bold)
                    styleCss += "font-weight:bold;";

                if (!string.IsNullOrEmpty(design.Font.color))
                    styleCss += "color:" + design.Font.color + ";";

                if (!string.IsNullOrEmpty(design.Font.font))
                    styleCss += "font-family:" + design.Font.font + ";";

                if(design.Font.italic)
                    styleCss += "font-style: italic;";

                if (!string.IsNullOrEmpty(design.Font.size))
                    styleCss += "font-size: " + design.Font.size + ";";

                if(design.Font.underLine)
                    styleCss += "text-decoration: underline;";
            }

            string posCss = string.Empty;
            if(design.Position != null)
            {
                posCss = "top:" + design.Position.Y + "px; left:" + design.Position.X + "px ;";
            }

            return new List<string>(){ styleCss, posCss };
        }

        /// <summary>
        /// Takes the leading run of digits and dots up to the first other character after index 0.
        /// For example, "12px" stops at 'p' and returns 12. A string made only of digits, such as
        /// "12", finds no stop and yields 0.
        /// </summary>
        private decimal ConvertPxToInt(string pxVal)
        {
            string toSplit = "0123456789.";
            for(int i =0; i <pxVal.Length; i++)
            {
                var index = toSplit.IndexOf(pxVal[i]);
                if(index == -1 && i>0)
                {
                    return Convert.ToInt32(pxVal.Substring(0, i));
                }
            }
            return 0;
        }

        /// <summary>
        /// Reset comes before the grid sheet so the grid's rules come later in the combined text
        /// and win over the reset ones. A missing file makes ReadAllText throw.
        /// </summary>
        private string GetCss()
        {
            var pathCss = new List<string>();
            pathCss.Add(HostingEnvironment.MapPath("~/Content/labeltemplate/reset.css"));
            pathCss.Add(HostingEnvironment.MapPath("~/Content/labeltemplate/labelgrid.css"));
            string css = string.Empty;
            pathCss.ForEach(p =>
            {
                var mapCss = System.IO.File.ReadAllText(p);
                var cleanCss = CleanUp(mapCss);
                css += cleanCss;
            });
            return css;
        }

        private string CleanUp(string s)
        {
            string result = s;
            // Matches block comments, including ones that span lines, and anything from "//" to
            // the end of a line. Line breaks are stripped only after this, so the "//" match still
            // ends where each line ends.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(/\\*(.|[\r\n])*?\\*/)|(//.*)");
            result = regex.Replace(result, "");
            result = result.Replace("\r", "").Replace("\n", "");
            return result;
        }

        /// <summary>
        /// Each of the length characters is drawn independently from the 52 letters, so ids can
        /// repeat. A length of 0 returns an empty string.
        /// </summary>
        private string GenerateBarcodeId(int length)
        {
            char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToArray();
            return new string (Enumerable.Repeat(chars, length)
                .Select(s => (s[random.Next(s.Length)]))
                .ToArray());
        }


        private bool IsNotDoc(object obj)
        {
            var recordTypes = EnumHelper<RecordTypeEnum>.GetSelectList().AsEnumerable();

            var otherTxnTypes = new int[]{ 500, 120, 122, 130, 470, 870 };

            // Only active types pass, plus 870 even when inactive. 640 and 460 are always
            // excluded.
            var all = UIHelper.GetTranTypes(AppSession).Where(t => (t.IsTxn || otherTxnTypes.Contains(t.TxnTypeID))
                        && t.TxnTypeID != 640 && (t.TxnTypeActive != 0 || t.TxnTypeID == 870) && t.TxnTypeID != 460);

            var txTypes = from l in recordTypes
                          join t in all
                          on l.Value
                          equals t.TxnTypeID.ToString()
                          select new
                          {
                              l = l,
                              t = t
                          } into a
                          where a.t.IsTxn
                          select a.l;
            // The argument is read dynamically, so it must expose LabelDesign.Type convertible to
            // int. Otherwise this throws at runtime.
            dynamic obj_type = ((dynamic)obj).LabelDesign.Type;
            var rt = txTypes.Where(tt => tt.Value == ((int)obj_type).ToString()).FirstOrDefault();
            // A type that matches a transaction record type, or is 122, 470 or 870, counts as a
            // document. Any other type returns true.
            if (rt == null)
            {
                if (((int)obj_type == 122
                    || (int)obj_type == 470
                    || (int)obj_type == 870))
                    return false;
                return true;
            }
            return false;
        }

    }
}
