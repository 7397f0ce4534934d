/*
 * Keeps a flat list of StyleSheetClass entries, each identified by the triple of property name,
 * parent name and class, and offers lookup, replace, add and remove by that triple. Add refuses a
 * second entry with the same triple, but Childs is a public settable list, so entries placed there
 * directly skip that check. Exist matches on property and parent only, whatever the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class CssTree
    {
        public CssTree() {
            Childs = new List<StyleSheetClass>();
        }
        
        public List<StyleSheetClass> Childs { get; set; }

        public StyleSheetClass GetChild(string propName, string parentName, string classname)
        {
            // First throws InvalidOperationException when no entry matches the triple.
            return Childs.Where(c => c.ParentName == parentName && c.PropertyName == propName && c.Class == classname).ToList().First();
        }

        public void UpdateChild(StyleSheetClass css)
        {
            // ToList copies the matches before any slot is overwritten; each match is replaced at
            // its own position, and with no match the list is left unchanged.
            Childs.Where(c => c.ParentName == css.ParentName && c.PropertyName == css.PropertyName && c.Class == css.Class).ToList().ForEach(child => {
                Childs[Childs.IndexOf(child)] = css;
            });
        }

        public StyleSheetClass Add(string propName, string ParentName,string @class) {
            // Returns the new entry, or null when the triple is already present, so callers must
            // check for null.
            if (Childs.Find(s => s.PropertyName == propName && s.ParentName == ParentName && @class == s.Class) == null)
            {
                var styleClass = new StyleSheetClass
                {
                    ParentName = ParentName,
                    PropertyName = propName,
                    Class = @class
                };
                Childs.Add(styleClass);
                return styleClass;
            }
            return null;
        }

        public void Remove(string propName, string ParentName,string @class)
        {
            // The matches are copied first so that removing from Childs does not change the
            // sequence Where is still enumerating.
            Childs.Where(css => css.PropertyName == propName && css.ParentName == ParentName && css.Class == @class).ToList().ForEach(prop =>
            {
                Childs.Remove(prop);
            });
        }

        public bool Exist(string propName, string ParentName)
        {
            // Recreates the list if a caller has set Childs to null.
            if (Childs == null) Childs = new List<StyleSheetClass>();

            return Childs.Find(s => s.PropertyName == propName && s.ParentName == ParentName) != null;
        }
        
    }
}
