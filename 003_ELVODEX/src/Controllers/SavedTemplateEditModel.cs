using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FenneNix;

namespace ELVODEX
{
    /// <summary>A saved template (email, notification, form or label) edited by the user (formTemplateController,
    /// emailEditTemplateController). Merge tokens are written [Property] (e.g. [DocNo], [CustomerRef.Name]) and run as the
    /// template processor's @Html.DATA("Property") calls.</summary>
    public class SavedTemplateEditModel : GenericEditorModel<SavedTemplateBase>, IEditModelExtention
    {
        private static readonly Regex MergeToken = new Regex(@"\[([A-Za-z_][A-Za-z0-9_]*(?:\.[A-Za-z_][A-Za-z0-9_]*)*)\]");

        public SavedTemplateEditModel(TemplateTypeEnum templateType)
            : base(templateType == TemplateTypeEnum.Email || templateType == TemplateTypeEnum.Notification
                   ? RecordTypeEnum.EmailTemplate : RecordTypeEnum.FormTemplate)
        {
            TemplateType = templateType;
        }

        public TemplateTypeEnum TemplateType { get; set; }

        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(id);
        }

        /// <summary>Changes the [Property] merge tokens of a subject or template text into the template processor's form
        /// and lists the properties found (sp.Subject for a subject, sp.Template with their count in sp.row for a template).</summary>
        public string ChangeMergeTokenFormat(string text, bool isSubject, ref SpecialNotification sp)
        {
            List<string> fields = MergeToken.Matches(text).Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
            if (isSubject)
            {
                sp.Subject = fields;
            }
            else
            {
                sp.Template = fields;
                sp.row = fields.Count;
            }
            return MergeToken.Replace(text, m => "@Html.DATA(\"" + m.Groups[1].Value + "\")");
        }
    }
}
