/*
 * Appends color overrides to a stylesheet string: for each known selector that the passed css
 * already mentions, a new rule using value is added at the end.
 */
using System;
using System.Linq;
using System.Web;
using Microsoft.CSharp.RuntimeBinder;


namespace ELVODEX
{
public partial class FormContainerPreviewModel : GenericEditorModel<FenneNix.FormEditModel>, IEditModelExtention
{
	public string EditColor(string css, dynamic value)
	{
		// These are plain substring tests, so each call appends again. The later rule wins over
		// earlier ones of equal specificity by CSS cascade order.
		if (css.Contains("div.editable_color_top"))
		{
			css += "div.editable_color_top{border-top : 4px solid " + value + "}";
		}
		if (css.Contains("h1.editable_color"))
		{
			css += "h1.editable_color{background : " + value + "}";
		}
		if (css.Contains("div.editable_color_bottom"))
		{
			css += "div.editable_color_bottom{border-bottom : 4px solid " + value + "}";
		}
		if (css.Contains("tr.editable_color"))
		{
			css += "tr.editable_color{background : " + value + "}";
		}
		if (css.Contains("h3.editable_color"))
		{
			css += "h3.editable_color{color : " + value + "}";
		}
		if (css.Contains("h1.title_color"))
		{
			css += "h1.title_color{color : " + value + "}";
		}
		return css;
	}
}
}
