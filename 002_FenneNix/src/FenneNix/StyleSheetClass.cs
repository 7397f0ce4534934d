/*
 * Produces CSS rule sets for a form layout and also models a single rule with its list of
 * declarations. SetDefaultStyleSheetForThemeTyep builds a fixed baseline tree, changing only a few
 * entries by ThemeTypeEnum, and returns the CssTree itself. SetStyleSheet instead reads a
 * FormContainer's settings, partly by walking its public properties with reflection, and returns
 * the tree serialized by JsonHelper.ToJSONAuto. Each rule comes from CssTree.Add and is filled
 * through AddStyle calls. The AddStyle defined here lazily creates the CssProp list through
 * ExistStyle and skips only exact name-and-value duplicates, while EditStyle and RemoveStyle act
 * on every entry that shares a property name.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class StyleSheetClass
    {
        /// <summary>
        /// Builds the baseline rules in three regions: global, template and title. Only the Modern
        /// and NoStyle values change the output: Modern adds a footer message rule and a white
        /// title, NoStyle adds a bold title, and every other type gets the shared rules with a
        /// black title.
        /// </summary>
        internal CssTree SetDefaultStyleSheetForThemeTyep (ThemeTypeEnum type)
        {
            // A fresh tree is created on every call, so no rules carry over between calls.
            var tree = new CssTree();
            

            #region global
            // Each Add call passes a name, a parent path and a selector, and returns the entry
            // that the following AddStyle calls fill with declarations.
            var css = tree.Add("Html", "FormContainer.Html", "html");
            css.AddStyle("font-family","sans-serif");
            css.AddStyle("-webkit-text-size-adjust", "100%");
            css.AddStyle("-ms-text-size-adjust", "100%");
            css.AddStyle("font-size", "10px");
            css.AddStyle("-webkit-tap-highlight-color", "rgba(0, 0, 0, 0)");

            var body = tree.Add("Body", "FormContainer.Body", "body");
            body.AddStyle("margin", "0");
            body.AddStyle("line-height", "1.42857143");
            body.AddStyle("color", "#333");
            body.AddStyle(" background-color", "#fff");


            // From here on, many rules share the same first two Add arguments ("PageWrap",
            // "FormContainer.PageWrap") and differ only in their selector.
            var page_wrap_2 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap,.page_wrap *");
            page_wrap_2.AddStyle("-webkit-box-sizing", "border-box");
            page_wrap_2.AddStyle(" -moz-box-sizing", "border-box");
            page_wrap_2.AddStyle("box-sizing", "border-box");

            // Centers the wrapper with a 320px minimum width and 30px side padding; the box-sizing
            // rules above make that padding count inside the width.
            var page_wrap_3 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap");
            page_wrap_3.AddStyle("float", "none");
            page_wrap_3.AddStyle("width", "100%");
            page_wrap_3.AddStyle("min-width", "320px");
            page_wrap_3.AddStyle("margin", "0px auto");
            page_wrap_3.AddStyle("padding", "0px 30px");


            // The content area inside the wrapper floats left at full width with rounded corners
            // and vertical spacing.
            var page_wrap_4 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap .content_wrap");
            page_wrap_4.AddStyle("float", "left");
            page_wrap_4.AddStyle("width", "100%");
            page_wrap_4.AddStyle(" margin-top", "30px");
            page_wrap_4.AddStyle("margin-bottom", "30px");
            page_wrap_4.AddStyle("background", "#fff");
            page_wrap_4.AddStyle("border-radius", " 20px");

            // Repeats the box-sizing declarations for the :before and :after pseudo-elements,
            // which the plain descendant rule above does not select.
            var page_wrap_5 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap:before,.page_wrap:after, .page_wrap *:before,.page_wrap *:after");
            page_wrap_5.AddStyle("-webkit-box-sizing", "border-box");
            page_wrap_5.AddStyle(" -moz-box-sizing", "border-box");
            page_wrap_5.AddStyle("box-sizing", "border-box");

            var page_wrap_6 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap b");
            page_wrap_6.AddStyle("font-weight", "bold");

            var page_wrap_7 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap h1");
            page_wrap_7.AddStyle("margin", ".67em 0");
            page_wrap_7.AddStyle("font-size", "2em");

            var page_wrap_8 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap img");
            page_wrap_8.AddStyle("border", "0");
            page_wrap_8.AddStyle("vertical-align", "middle");

            // Tables inside the wrapper collapse their borders and fill the full width.
            var page_wrap_9 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table");
            page_wrap_9.AddStyle("border-spacing", "0");
            page_wrap_9.AddStyle("border-collapse", "collapse");
            page_wrap_9.AddStyle(" background-color", "transparent");
            page_wrap_9.AddStyle(" float", "left");
            page_wrap_9.AddStyle(" width", "100%");
            page_wrap_9.AddStyle("margin-bottom", " 0px");
            // ExistStyle compares name and value together, so this second " background-color"
            // entry is kept alongside the "transparent" one and follows it in the list.
            page_wrap_9.AddStyle(" background-color", "#fff");


            var page_wrap_10 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap td,.page_wrap th");
            page_wrap_10.AddStyle("padding", "0");

            var page_wrap_11 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap h1,.page_wrap h2,.page_wrap h4,.page_wrap h5,.page_wrap h6");
            page_wrap_11.AddStyle("font-family", "inherit");
            page_wrap_11.AddStyle("font-weight", "bold");
            page_wrap_11.AddStyle("line-height", "1.2");
            page_wrap_11.AddStyle("color", "inherit");

            var page_wrap_12 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap p");
            page_wrap_12.AddStyle("margin", "0 0 10px");
            page_wrap_12.AddStyle("font-family", "inherit");
            page_wrap_12.AddStyle("line-height", "1.2");


            var page_wrap_13 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap ul,.page_wrap ul ul");
            page_wrap_13.AddStyle("margin-top", "0");
            page_wrap_13.AddStyle("margin-bottom", "0");
            page_wrap_13.AddStyle("padding", "0px");

            var page_wrap_14 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap th");
            page_wrap_14.AddStyle("text-align", "left");


            // Gives every header, body and footer cell the same padding, alignment and inherited
            // font size.
            var page_wrap_15 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table > thead > tr > th,.page_wrap table > tbody > tr > th,.page_wrap table > tfoot > tr > th,.page_wrap table > thead > tr > td,.page_wrap table > tbody > tr > td,.page_wrap table > tfoot > tr > td");
            page_wrap_15.AddStyle("padding", "10px 16px");
            page_wrap_15.AddStyle("line-height", "1.42857143");
            page_wrap_15.AddStyle("vertical-align", "middle");
            page_wrap_15.AddStyle("text-align", "left");
            page_wrap_15.AddStyle("font-size", "inherit");

            // Added after the general cell rule above, with a selector narrowed to body cells, to
            // set top alignment and a lighter text color.
            var page_wrap_16 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table > tbody > tr > td");
            page_wrap_16.AddStyle(" vertical-align", "top");
            page_wrap_16.AddStyle("color", "#666");
            page_wrap_16.AddStyle("font-weight", "normal");

            var page_wrap_17 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table > thead > tr");
            page_wrap_17.AddStyle("filter", "progid:DXImageTransform.Microsoft.gradient( startColorstr='#f5f5f5', endColorstr='#efefef',GradientType=0 )");
            page_wrap_17.AddStyle("border-radius", "4px 4px 0px 0px");

            var page_wrap_18 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table > thead > tr > td");
            page_wrap_18.AddStyle("border-bottom", "1px solid #e8e8e8");
            page_wrap_18.AddStyle(" border-top", "1px solid #e8e8e8");
            page_wrap_18.AddStyle(" color", "#444");
            page_wrap_18.AddStyle(" font-weight", "bold");
            page_wrap_18.AddStyle(" text-transform", "uppercase");


            var page_wrap_19 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table > thead > tr > td, .page_wrap table > tbody > tr > td");
            page_wrap_19.AddStyle("text-align", "left");

            // Stripes even body rows; the hover rule below sets a separate background for the row
            // under the pointer.
            var page_wrap_20 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table > tbody > tr:nth-of-type(even)");
            page_wrap_20.AddStyle("background-color", "#f9f9f9");

            var page_wrap_21 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table > tbody > tr:hover");
            page_wrap_21.AddStyle(" background", " #f7fafe");

            var page_wrap_22 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap table > tbody > tr ");
            page_wrap_22.AddStyle(" border-bottom", "1px solid #f4f4f4");

            // Item and summary table wrappers get overflow-x auto, so a wide table scrolls inside
            // its wrapper.
            var page_wrap_23 = tree.Add("PageWrap", "FormContainer.PageWrap", ".page_wrap .Item_Table_Wrap,.page_wrap .Footer_Summary_Docfinal_Table_Wrap");
            page_wrap_23.AddStyle("float", "left");
            page_wrap_23.AddStyle(" min-height", ".01%");
            page_wrap_23.AddStyle(" overflow-x", "auto");
            page_wrap_23.AddStyle(" margin", "0");
            page_wrap_23.AddStyle(" width", "100%");

            #endregion

            #region template

            // Template rules lay out the document sections; this first one makes the main wrappers
            // full-width floating blocks.
            var template_1 = tree.Add("Template", "FormContainer.Template", ".Title_Logo_Wrap,.Ship_Bill_Contact_Info_Wrap,.doc_list_wrap,.Footer_Custom_Message_Wrap,.Footer_Custom_Message_Wrap h6,.doc_detail_wrap");
            template_1.AddStyle("float", "left");
            template_1.AddStyle("width", "100%");

            var template_2 = tree.Add("Template", "FormContainer.Template", ".header_section");
            template_2.AddStyle("border", "2px solid white");

            var template_3 = tree.Add("Template", "FormContainer.Template", ".items_section");
            template_3.AddStyle("border", "2px solid white");

            var template_4 = tree.Add("Template", "FormContainer.Template", ".footer_section");
            template_4.AddStyle("border", "2px solid white");

            var template_5 = tree.Add("Template", "FormContainer.Template", ".footer_Section_Custom_Message");
            template_5.AddStyle("font-style", "italic");

            var template_6 = tree.Add("Template", "FormContainer.Template", ".Company_Docbasic_Docdetail_Wrap");
            template_6.AddStyle("padding", "1px");

            var template_7 = tree.Add("Template", "FormContainer.Template", ".Footer_Summary_Docfinal_Wrap");
            template_7.AddStyle("padding", "1px");

            var template_8 = tree.Add("Template", "FormContainer.Template", ".Item_List_Wrap");
            template_8.AddStyle("padding", "1px");

            // Gives the contact, list and detail wrappers 30px vertical padding; .doc_list_wrap
            // gets its own padding-top and padding-bottom in a later rule.
            var template_9 = tree.Add("Template", "FormContainer.Template", ".Ship_Bill_Contact_Info_Wrap,.doc_list_wrap,.doc_detail_wrap");
            template_9.AddStyle("padding", "30px 0px");

            var template_10 = tree.Add("Template", "FormContainer.Template", ".doc_detail_wrap");
            template_10.AddStyle("border-top", "1px dotted #ddd");
            template_10.AddStyle("border-bottom", "1px dotted #ddd");

            // Company and document detail blocks float side by side, each capped at 240px.
            var template_11 = tree.Add("Template", "FormContainer.Template", ".company , .docdetail");
            template_11.AddStyle("float", "left");
            template_11.AddStyle("max-width", "240px");

            var template_12 = tree.Add("Template", "FormContainer.Template", ".company h2,.docdetail h2,.company p,.docdetail p,.docbasic p,.Ship_Info h3,.Ship_Info h4,.Ship_Info p,.Bill_Info h3,.Bill_Info h4,.Bill_Info p,.Contact_Info h3,.Contact_Info h4,.Contact_Info p");
            template_12.AddStyle("float", "left");
            template_12.AddStyle("width", "100%");

            var template_13 = tree.Add("Template", "FormContainer.Template", ".space_div");
            template_13.AddStyle("margin-bottom", "1.5%");

            var template_14 = tree.Add("Template", "FormContainer.Template", ".company h2,.docdetail h2,.Ship_Info h4,.Bill_Info h4,.Contact_Info h4");
            template_14.AddStyle("margin", "0px");

            var template_15 = tree.Add("Template", "FormContainer.Template", ".company h2,.docdetail h2");
            template_15.AddStyle("color", "#2b5a94");

            var template_16 = tree.Add("Template", "FormContainer.Template", ".company p,.docdetail p,.doc_info_wrap p,.Ship_Info p,.Bill_Info p,.Contact_Info p");
            template_16.AddStyle("color", "#666");
            template_16.AddStyle("line-height", "20px");
            template_16.AddStyle(" margin-bottom", "0px");
            template_16.AddStyle("margin-top", "10px");

            // The document info block floats right at a fixed 250px, opposite the company block.
            var template_17 = tree.Add("Template", "FormContainer.Template", ".doc_info_wrap");
            template_17.AddStyle("float", "right");
            template_17.AddStyle("width", "250px");

            var template_18 = tree.Add("Template", "FormContainer.Template", ".doc_info_wrap p");
            template_18.AddStyle(" margin-top", "2px");

            var template_19 = tree.Add("Template", "FormContainer.Template", ".doc_info_wrap p:first-child");
            template_19.AddStyle(" margin-top", "0px");

            // Bold labels inside the info block float left at a fixed 110px and are right-aligned,
            // so the values after them line up in a column.
            var template_20 = tree.Add("Template", "FormContainer.Template", ".doc_info_wrap p b");
            template_20.AddStyle(" float", "left");
            template_20.AddStyle(" width", "110px");
            template_20.AddStyle(" font-weight", "600");
            template_20.AddStyle(" text-align", "right");
            template_20.AddStyle(" margin-right", "16px");

            // Ship, bill and contact blocks take half the width each, so two of them sit on one
            // row.
            var template_21 = tree.Add("Template", "FormContainer.Template", ".Ship_Info,.Bill_Info,.Contact_Info");
            template_21.AddStyle(" float", "left");
            template_21.AddStyle(" width", "50%");

            var template_22 = tree.Add("Template", "FormContainer.Template", ".Ship_Info h3,.Bill_Info h3,.Contact_Info h3");
            template_22.AddStyle("text-transform", "uppercase");


            var template_23 = tree.Add("Template", "FormContainer.Template", ".Ship_Info h4,.Bill_Info h4,.Contact_Info h4");
            template_23.AddStyle("margin-top", "15px");
            template_23.AddStyle(" font-weight", "600");

            var template_24 = tree.Add("Template", "FormContainer.Template", ".Ship_Info p,.Bill_Info p,.Contact_Info p");
            template_24.AddStyle("margin-top", "8px");


            var template_25 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap");
            template_25.AddStyle("padding-top", "10px");
            template_25.AddStyle("padding-bottom", "0px");

            // Quantity, price, extension, title and total cells are right-aligned.
            var template_26 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap table tr td.table_qty,.doc_list_wrap table tr td.table_price,.doc_list_wrap table tr td.table_ext,.doc_list_wrap table tr td.table_title,.doc_list_wrap table tr td.table_total");
            template_26.AddStyle("text-align", "right");


            // A divider row draws a thicker top border and drops the row's bottom border.
            var template_27 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap table tr.table_divider_row");
            template_27.AddStyle("border-top", "3px solid #eee");
            template_27.AddStyle("border-bottom", "none");

            var template_28 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap table tr.table_divider_row td");
            template_28.AddStyle(" padding-top", "20px");
            template_28.AddStyle("padding-bottom", "0px");

            // The final row keeps a white background, marked !important.
            var template_29 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap table tr.table_final_row");
            template_29.AddStyle("background", " #fff !important");
            template_29.AddStyle("border-bottom", "none");

            var template_30 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap table tr.table_final_row td");
            template_30.AddStyle("padding-bottom", "0px");

            var template_31 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap table tr.table_final_row td.table_info b");
            template_31.AddStyle("float", "left");
            template_31.AddStyle("font-weight", "600");
            template_31.AddStyle("width", "100px");

            var template_32 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap table tr td.table_title,.doc_list_wrap table tr td.table_total");
            template_32.AddStyle("font-weight", "600");

            // The total cell also takes the heading blue used for company and detail titles.
            var template_34 = tree.Add("Template", "FormContainer.Template", ".doc_list_wrap table tr td.table_total");
            template_34.AddStyle("color", "#2b5a94");


            // Only the Modern type adds this rule; for other types this selector keeps just the
            // float and width set by the first template rule.
            if (type == ThemeTypeEnum.Modern)
            {
                var template_35 = tree.Add("Template", "FormContainer.Template", ".Footer_Custom_Message_Wrap");
                template_35.AddStyle("padding", "0px");
                template_35.AddStyle("border-bottom", "4px solid #2b5a94");
            }


            // Added for every theme type, after the Modern check.
            var template_33 = tree.Add("Template", "FormContainer.Template", ".Footer_Custom_Message_Wrap h6");
            template_33.AddStyle("color", "#bbb");
            template_33.AddStyle("font-weight", "normal");
            template_33.AddStyle("text-align", "center");
            template_33.AddStyle("border-top", "1px solid #eee");
            template_33.AddStyle("padding", "35px 0px 40px");
            template_33.AddStyle("margin", "60px 0px 0px");

            #endregion

            #region Title
            // Matches the title rule in SetStyleSheet, except that float is fixed to left here and
            // the theme is tested by enum value rather than by name.
            var title_1 = tree.Add("Title", "FormContainer.Title", "h1.formEdit_Title");
            title_1.AddStyle("color", type == ThemeTypeEnum.Modern ? "#fff" : "black");
            title_1.AddStyle("float", "left");
            title_1.AddStyle("font-size", "24px");
            title_1.AddStyle("margin-bottom", "0");
            title_1.AddStyle("margin-top", "0");
            title_1.AddStyle("padding", "14px 60px 18px 40px");
            title_1.AddStyle("text-transform", "uppercase");
            title_1.AddStyle("width", "auto");

            // Only NoStyle adds bold; other types leave font-weight out of this rule.
            if (type == ThemeTypeEnum.NoStyle)
                title_1.AddStyle("font-weight", "bold");
            #endregion

            // The tree is returned unserialized; only SetStyleSheet converts its tree to a string.
            return tree;
        }

        /// <summary>
        /// Builds rules from one FormContainer's settings. The title rule comes first, then a
        /// reflection pass over the container's properties adds logo, font, color and margin rules,
        /// and the tree is serialized at the end. fContainer, its ThemeRef and its FormLogo are
        /// dereferenced before the loop, so all three must be non-null.
        /// </summary>
        internal string SetStyleSheet(FormContainer fContainer)
        {

            var reltype = typeof(FormContainer);
            // GetProperties returns public properties in no guaranteed order, so the order of the
            // rules added inside the loop follows reflection rather than a fixed sequence.
            var properties = reltype.GetProperties();
            
            var tree = new CssTree();

            #region title
            var title_1 = tree.Add("Title", "FormContainer.Title", "h1.formEdit_Title");
            // The theme is chosen by comparing its Name string: exactly "Modern" gives white title
            // text, and any other name gives black.
            title_1.AddStyle("color", fContainer.ThemeRef.Name == "Modern" ? "#fff": "black");
            // The title floats away from the logo. Placement Left gives float right; Right, Center
            // or any other value gives float left.
            title_1.AddStyle("float", fContainer.FormLogo.Placement == PositionEnum.Left ? "right" : "left");
            title_1.AddStyle("font-size", "24px");
            title_1.AddStyle("margin-bottom", "0");
            title_1.AddStyle("margin-top", "0");
            title_1.AddStyle("padding", "14px 60px 18px 40px");
            title_1.AddStyle("text-transform", "uppercase");
            title_1.AddStyle("width", "auto");

            // Only a theme named exactly "No Style" adds bold to the title.
            if (fContainer.ThemeRef.Name == "No Style")
                title_1.AddStyle("font-weight", "bold");
            #endregion

            // Each property value is read once per test in the else-if chain, and the first branch
            // that matches wins. A null value fails every type test, so only the name test for
            // "Color" can match it.
            foreach (var item in properties)
            {
                // The FormLogo branch reads its sub-values from fContainer.FormLogo rather than
                // from the value just reflected.
                if (item.GetValue(fContainer, null) is FormLogo)
                {
                    // Only FormLogo properties whose values are a SizeEnum or a PositionEnum
                    // produce rules; any other sub-property is ignored.
                    foreach (var subprop in typeof(FormLogo).GetProperties())
                    {
                        if (subprop.GetValue(fContainer.FormLogo, null) is SizeEnum)
                        {
                            // Each SizeEnum-valued property adds a logo rule under its own name.
                            // max-height comes from the enum's integer value, so an underlying
                            // value of 80 would give "80px".
                            var logo_1 = tree.Add(subprop.Name, "FormContainer.FormLogo", ".editable_logo");
                            logo_1.AddStyle("width", "auto");
                            logo_1.AddStyle("height", "auto");
                            logo_1.AddStyle("max-height", ((int)fContainer.FormLogo.Size) +"px");

                            // This template rule is added only inside the size branch. Its
                            // position relative makes .Title_Logo_Wrap the containing block for
                            // absolutely positioned descendants.
                            var templateLogo = tree.Add("Template", "FormContainer.Template", ".Title_Logo_Wrap");
                            templateLogo.AddStyle("position", "relative");
                            templateLogo.AddStyle("margin-bottom", "5%");
                        }
                        else if (subprop.GetValue(fContainer.FormLogo, null) is PositionEnum)
                        {
                            

                            // Each PositionEnum-valued property adds a logo rule under its own
                            // name, starting with a 5px top margin.
                            var logo_2 = tree.Add(subprop.Name, "FormContainer.FormLogo", ".editable_logo");
                            logo_2.AddStyle("margin-top", "5px");

                            // Left pins the logo at left 0 and Right pins it at right 0. Center
                            // sets both left and right to 40%, which leaves the middle 20% of the
                            // width. Any other value adds no offset.
                            switch (fContainer.FormLogo.Placement)
                            {
                                case PositionEnum.Left:
                                    logo_2.AddStyle("left", "0");
                                    break;
                                case PositionEnum.Right:
                                    logo_2.AddStyle("right", "0");
                                    break;
                                case PositionEnum.Center:
                                    logo_2.AddStyle("left", "40%");
                                    logo_2.AddStyle("right", "40%");
                                    break;
                            }
               
                            // position absolute is added after the switch, so it is present
                            // whatever the placement is.
                            logo_2.AddStyle("position", "absolute");
                        }
                    }
                }
                else if (item.GetValue(fContainer, null) is FormFont)
                {
                    // The FormFont branch reads values from fContainer.Font. A string property set
                    // to null fails the string test and adds nothing.
                    foreach (var subprop in typeof(FormFont).GetProperties())
                    {
                        if (subprop.GetValue(fContainer.Font, null) is string)
                        {
                            // ItemFontColor drives the color of editable labels and also makes
                            // them bold.
                            if (subprop.Name == "ItemFontColor")
                            {
                                var font_1 = tree.Add(subprop.Name, "FormContainer.FormFontColor", "label.editable_color");

                                font_1.AddStyle("color", fContainer.Font.ItemFontColor);
                                font_1.AddStyle("font-weight", "bold");
                            }
                            else
                            {
                                // Every other string-valued property adds the same font-family
                                // rule under its own name, always taking its value from Font.Font;
                                // for example, "Arial" gives font-family Arial.
                                var font_2 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font");
                                font_2.AddStyle("font-family", fContainer.Font.Font);
                            }
                        }
                        else if (subprop.GetValue(fContainer.Font, null) is short)
                        {
                            // Only boxed values of exactly type short reach this test. SizeFont
                            // sets the header and footer font size, so a SizeFont of 12 gives
                            // "12px".
                            if (subprop.Name == "SizeFont")
                            {

                                var font_1 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font div.header_Section , .editable_font div.footer_Section");
                                font_1.AddStyle("font-size", fContainer.Font.SizeFont + "px");
                            }
                            else {

                                // Every other short property sets the items section size from
                                // ItemSize. The rules after it set nested labels and headings to
                                // inherit that size, with the h4 value marked !important.
                                var font_2 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font div.items_Section");
                                font_2.AddStyle("font-size", fContainer.Font.ItemSize + "px");
                                font_2.AddStyle("line-height", "1.42857143");
                                font_2.AddStyle("color", "#333");

                                var font_3 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font div.items_Section td > label.editable_font");
                                font_3.AddStyle("font-size", "inherit");

                                var font_4 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font h3.editable_font");
                                font_4.AddStyle("font-size", "inherit");

                                var font_5 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font h5.editable_font");
                                font_5.AddStyle("font-size", "inherit");
                     
                                var font_6 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font h4.editable_font");
                                font_6.AddStyle("font-size", "inherit  !important");
        
                                var font_7 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font h6.editable_font");
                                font_7.AddStyle("font-size", "inherit");
                                
                                var font_8 = tree.Add(subprop.Name, "FormContainer.FormFont", ".editable_font h1.editable_font");
                                font_8.AddStyle("font-size", "inherit");
                            }

              
                        }
                    }
                }
                else if (item.Name == "Color")
                {
                    // Color is matched by property name, not by type. The theme name then picks
                    // the rules: "Modern" colors borders and backgrounds, "No Style" colors the
                    // title text, and any other name adds neither set.
                    if (fContainer.ThemeRef.Name == "Modern")
                    {

                        // With Color "#2b5a94", the top border becomes "4px solid #2b5a94" and the
                        // same color fills the h1 and table row backgrounds.
                        var color_1 = tree.Add(item.Name, "FormContainer.Color", "div.editable_color_top");
                        color_1.AddStyle("border-top", "4px solid "+ fContainer.Color);

                        var color_2 = tree.Add(item.Name, "FormContainer.Color", "h1.editable_color");
                        color_2.AddStyle("background", fContainer.Color);


                        var color_3 = tree.Add(item.Name, "FormContainer.Color", "div.editable_color_bottom");
                        color_3.AddStyle("border-bottom", "4px solid "+ fContainer.Color);


                        var color_4 = tree.Add(item.Name, "FormContainer.Color", "tr.editable_color");
                        color_4.AddStyle("background", fContainer.Color);
                    }
                    else if (fContainer.ThemeRef.Name == "No Style")
                    {

                        // For "No Style", the color goes on the title text instead of a
                        // background, together with bold.
                        var color_1 = tree.Add(item.Name, "FormContainer.Color", "h1.editable_color");
                        color_1.AddStyle("color", fContainer.Color);
                        color_1.AddStyle("font-weight", "bold");

                    }

                    // Added under every theme name, so h3 headings always follow the chosen color.
                    var color_5 = tree.Add(item.Name, "FormContainer.Color", "h3.editable_color");
                    color_5.AddStyle("color", fContainer.Color);
                }

                else if (item.GetValue(fContainer, null) is MarginObject)
                {

                    // The margin values are applied as padding on div.editable_margin, with one
                    // rule per side named Top, Bottom, Left and Right. They are read from
                    // fContainer.Margin, so a Top of 20 gives padding-top "20px".
                    var margin_3 = tree.Add("Top", "FormContainer.Margin", "div.editable_margin");
                    margin_3.AddStyle("padding-top", (fContainer.Margin.Top).ToString() + "px");

                    var margin = tree.Add("Bottom", "FormContainer.Margin", "div.editable_margin");
                    margin.AddStyle("padding-bottom", (fContainer.Margin.Bottom).ToString() + "px");

                    var margin_2 = tree.Add("Left", "FormContainer.Margin", "div.editable_margin");
                    margin_2.AddStyle("padding-left", (fContainer.Margin.Left).ToString() + "px");

                    var margin_1 = tree.Add("Right", "FormContainer.Margin", "div.editable_margin");
                    margin_1.AddStyle("padding-right", (fContainer.Margin.Right).ToString() + "px");
                     
                }
            }

            // Unlike the default builder, this method returns a string serialized by
            // JsonHelper.ToJSONAuto instead of the tree.
            return JsonHelper.ToJSONAuto(tree);
        }
        public string ParentName
        {
            get;
            set;
        }
        public string PropertyName
        {
            get;
            set;
        }

        public string Class
        {
            get;
            set;
        }

        /// <summary>
        /// The declaration list starts null and is created by ExistStyle on first use; EditStyle
        /// and RemoveStyle use it without creating it.
        /// </summary>
        public List<CssProperty> CssProp { get; set; }

        /// <summary>
        /// StartBracket and EndBracket return fixed brace strings for wrapping the declarations.
        /// </summary>
        public string StartBracket
        {
            get
            {
                return "{";
            }
        }

        public string EndBracket
        {
            get
            {
                return "}";
            }
        }



        #region Methods

        /// <summary>
        /// Checks if a style exist.
        /// </summary>
        /// <returns><c>true</c>, if style exist, <c>false</c> otherwise.</returns>
        /// <param name="csspropName">Csspropertyname.</param>
        /// <param name="cssValueName">Cssvaluename.</param>
        public bool ExistStyle(string csspropName, string cssValueName)
        {
            // This lazy creation is what lets AddStyle call CssProp.Add on a new instance.
            if (CssProp == null) CssProp = new List<CssProperty>();

            // A match needs both name and value equal. With ("color", "#666") stored, a query for
            // ("color", "#333") returns false.
            return CssProp.Find(s => s.CssProp == csspropName && s.CssPropertyValue == cssValueName) != null;

        }
        /// <summary>
        /// Edit Style.
        /// </summary>
        public void EditStyle(string cssProp, string cssValue)
        {

            (CssProp.Where(css => css.CssProp == cssProp).ToList()).ForEach(prop =>
            {
                // Every entry with the given name is updated, including duplicates that hold
                // different values. If no entry has that name, nothing is added. CssProp must
                // already exist.
                prop.CssPropertyValue = cssValue;
            });
        }

        /// <summary>
        /// Adds a style.
        /// </summary>
        /// <param name="csspropName">Csspropertyname.</param>
        /// <param name="cssValueName">Cssvaluename.</param>
        public void AddStyle(string csspropName, string cssValueName)
        {
            // Adds only when this exact name-and-value pair is absent, so adding ("margin", "0")
            // twice stores it once, while ("margin", "0px") would be stored as a separate entry.
            if (!ExistStyle(csspropName, cssValueName))
            {
                // Safe to call Add here because ExistStyle has just created CssProp if it was
                // null.
                CssProp.Add(new CssProperty
                {
                    CssProp = csspropName,
                    CssPropertyValue = cssValueName
                });
            }
        }

        /// <summary>
        /// Removes a style.
        /// </summary>
        /// <param name="cssProp">The CSS property.</param>
        /// <param name="cssValue">The CSS value.</param>
        public void RemoveStyle(string cssProp, string cssValue)
        {

            (CssProp.Where(css => css.CssProp == cssProp).ToList()).ForEach(prop =>
            {
                // Removes every entry whose name equals cssProp. The ToList snapshot is needed
                // because removing from CssProp while enumerating it directly would throw
                // InvalidOperationException.
                CssProp.Remove(prop);
            });
        }
        #endregion
    }
}
