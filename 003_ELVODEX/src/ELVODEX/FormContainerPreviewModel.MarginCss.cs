/*
 * Turns an edit of one side of a form container's margin into a CSS padding rule for
 * div.editable_margin, appended to the given CSS text.
 */
using FenneNix;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        public string EditMarging(string propertyName, string css, object value, FormContainer container)
        {
            // The named property is read from Margin by reflection, and only a short value leads
            // to a rule; otherwise css is returned unchanged.
            if (container.Margin.GetType().GetProperty(propertyName).GetValue(container.Margin) is short)
            {
                if (propertyName == "Top")
                {
                    // Appends only if the selector is already present, so value 8 adds padding-top
                    // : 8px.
                    if (css.Contains("div.editable_margin")) css += "div.editable_margin{padding-top : " + value + "px}";
                }
                else if (propertyName == "Bottom")
                {
                    if (css.Contains("div.editable_margin")) css += "div.editable_margin{padding-bottom : " + value + "px}";
                }
                else if (propertyName == "Left")
                {
                    if (css.Contains("div.editable_margin")) css += "div.editable_margin{padding-left : " + value + "px}";
                }
                else
                {
                    // Any name other than Top, Bottom or Left becomes padding-right.
                    if (css.Contains("div.editable_margin")) css += "div.editable_margin{padding-right : " + value + "px}";
                }
            }
            return css;
        }
    }
}
