/*
 * Extends a preview stylesheet string with override rules for color, font family and font size. A
 * rule is appended only when its selector already appears in the input, and its later position
 * lets it win by CSS cascade order.
 */
using FenneNix;
using System;


namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        #region web interface

        public string EditItemColor(string css, Object value)
        {
            if(css.Contains("label.editable_color"))
	        {
                css += "label.editable_color{color : " + value + " ; font-weight: bold}";
	        }
            return css;
        }

        public string EditFont(string propertyName, string css, Object value, FormContainer container)
        {
            // propertyName must name a public property of container.Font. The runtime type of its
            // current value chooses the rule, and any other type returns css unchanged.
            Object typeCheck = container.Font.GetType().GetProperty(propertyName).GetValue(container.Font, null);
            if (typeCheck is string)
            {
                if(css.Contains(".editable_font"))
	            {
                    css += ".editable_font{font-family : " + value + "}";
	            }
            }
            else if(typeCheck is short)
            {
                // SizeFont sizes the header and footer, and any other short property sizes the
                // items. For example, value 12 yields font-size : 12px.
                if (propertyName == "SizeFont")
                {
                    if (css.Contains(".editable_font div.header_Section , .editable_font div.footer_Section"))
                    {
                        css += ".editable_font div.header_Section , .editable_font div.footer_Section{font-size : " + value + "px}";
                    }
                }
                else if(css.Contains(".editable_font div.items_Section"))
                {
                    css += ".editable_font div.items_Section{font-size : " + value + "px}";
                }
            }
            return css;
        }
        #endregion
    }
}
