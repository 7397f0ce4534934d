/*
 * Describes a link: its URI template, type, placement, styling, order, routing and display flags,
 * plus show conditions that compare a value against a stored one. ReplaceTokens fills #Property#
 * tokens in the URI from a data object through DataServiceHelper, and Clone copies all eighteen
 * properties into a new LinkInfo.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class LinkInfo : ICloneable
    {
        public string Uri { get; set; }
        public bool IsHashUrl { get; set; }
        public LinkInfoTypeEnum Type { get; set; }
        public LinkInfoPlacementEnum Placement { get; set; }
        public string PropertyName { get; set; }
        public string CssClass { get; set; }
        public short DisplayOrder { get; set; }
        
        public RouteInfo Routing { get; set; }

        /// <summary>
        /// Each #name# token in Uri is replaced with the value of that possibly nested property of
        /// data. For example, "/Order/Edit/#Id#" with Id = 5 gives "/Order/Edit/5".
        /// </summary>
        public string ReplaceTokens(object data)
        {
            // The lazy match stops at the next '#', so "#A#/#B#" yields two tokens rather than one
            // spanning both.
            string pattern = "#(.*?)#";

            System.Text.RegularExpressions.MatchCollection rgx = System.Text.RegularExpressions.Regex.Matches(Uri, pattern);

            string ret = Uri;
            foreach (System.Text.RegularExpressions.Match m in rgx)
            {
                string prop = m.Value.Replace("#", string.Empty);
                var val = DataServiceHelper.GetNestedPropertyValue((dynamic)data, prop);
                var type = DataServiceHelper.GetNestedPropertyType(prop, (dynamic)data);
                if (type != null && type.IsEnum)
                {
                    // Enum values are written as their numeric value rather than their name.
                    ret = ret.Replace(m.Value, ((int)val).ToString());
                }
                else
                {
                    // Replace swaps every occurrence of the token, so a repeated token is filled
                    // on its first match.
                    ret = ret.Replace(m.Value, Convert.ToString(val));
                }
            }

            // A hash link discards the filled URI and always returns "#".
            if (!IsHashUrl)
                return ret ?? "";
            else
                return "#";
        }
        
        #region ===== Old WF Specific stuff ===== 
        public List<LinkInfoShowCondition> ShowConditions { get; set; }
        public bool HRAfter { get; set; }
        
        public string LinkText { get; set; }        
        public bool AddTargetBlank { get; set; }

        public RecordTypeEnum RecordTypeForLinkText { get; set; }
        public bool PreventRenderAction { get; set; }

        public bool Hide { get; set; }
        #endregion

        #region ===== Original Reciprocity Attributes =====
        public string Caption { get; set; }
        public string JsClass { get; set; }
        public string CustomAttribute { get; set; }
        #endregion
                
        /// <summary>
        /// The copy is shallow: the clone shares the same Routing object and ShowConditions list as
        /// the source.
        /// </summary>
        public object Clone()
        {
            return new LinkInfo
            {
                AddTargetBlank = this.AddTargetBlank,
                Caption = this.Caption,
                CssClass = this.CssClass,
                CustomAttribute = this.CustomAttribute,
                DisplayOrder = this.DisplayOrder,
                Hide = this.Hide,
                HRAfter = this.HRAfter,
                IsHashUrl = this.IsHashUrl,
                JsClass = this.JsClass,
                LinkText = this.LinkText,
                Placement = this.Placement,
                PreventRenderAction = this.PreventRenderAction,
                PropertyName = this.PropertyName,
                RecordTypeForLinkText = this.RecordTypeForLinkText,
                Routing = this.Routing,
                ShowConditions = this.ShowConditions,
                Type = this.Type,
                Uri = this.Uri
            };
        }
    }

    public class LinkInfoShowCondition
    {
        public string PropertyName { get; set; }
        public object Condition { get; set; }
        /// <summary>
        /// Compares with Condition.Equals, so Condition must be set and boxed types must match (an
        /// int 1 does not equal a long 1). NotCondition inverts the result.
        /// </summary>
        public bool IsTrue(object value)
        {
            bool b = Condition.Equals(value);
            if (NotCondition)
                return !b;
            else
                return b;
        }

        public bool NotCondition { get; set; }
    
    }
}
