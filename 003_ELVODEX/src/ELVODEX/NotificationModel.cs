/*
 * Turns brace placeholders in a notice's message into HTML links.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ELVODEX
{
    public class NotificationModel : PublicPageModel
    {
        public Notification Notice { get; set; }

        public void ParseLinks()
        {
            var rgx = new Regex(@"{(.*?)}");
            // The lazy match finds each "{...}" token. Keys in Links include the braces, so
            // "{here}" with a link becomes an anchor reading "here", and tokens with no link stay
            // as text.
            foreach (string t in rgx.Matches(Notice.Message).Cast<Match>().Select(m => m.Value).Distinct().ToList())
            {
                if (Notice.Links.ContainsKey(t))
                {
                    string link = "<a href=\"" + Notice.Links[t] + "\">" + t.Replace("{", "").Replace("}", "") + "</a>";
                    Notice.Message = Notice.Message.Replace(t, link);
                }
            }
        }
    }
}
