/*
 * Provides Razor view extensions that render a checkbox with a hidden fallback, and that collect
 * script and stylesheet references in the per-request HttpContext.Items to print them later in the
 * page. It also builds the main menu, side-menu and breadcrumb markup from UIHelper.GetMenu,
 * filtered by the role's permissions. AddJavaScript and AddStyle must run before the matching
 * RenderJavaScripts and RenderStyles within the same request, because their lists exist only in
 * HttpContext.Items under the _jSViewDataName and _styleViewDataName keys. MainAppMenu and the two
 * side-menu builders store their finished HTML as strings in session state, so any later call in
 * that session returns the stored string without querying menus or checking rights again.
 * AppMenuRecursion and CheckSubmenuTypeRights are private steps of MainAppMenu, while the
 * remaining helpers each build small tags on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Text;
using FenneNix;
namespace ELVODEX
{
    public static partial class MVCStringHelper
    {
        /// <summary>
        /// Emits a checkbox input followed by a hidden input with the same name and the value
        /// false, so the form always posts that name even when the box is unchecked; when it is
        /// checked, the checkbox's true comes first in the posted data.
        /// </summary>
        public static MvcHtmlString GenericEditorCheckBoxFor<TModel, TValue>(this HtmlHelper<TModel> html, System.Linq.Expressions.Expression<Func<TModel, TValue>> expression, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder container = null;

            container = new TagBuilder("input");

            // PropertyName holds only the last member of the expression, so m =>
            // m.Address.IsActive yields the name IsActive rather than a dotted path.
            ModelMetadata metadata = ModelMetadata.FromLambdaExpression<TModel, TValue>(expression, html.ViewData);
            container.Attributes.Add(new KeyValuePair<string, string>("name", metadata.PropertyName));
            container.Attributes.Add(new KeyValuePair<string, string>("type", "checkbox"));
            // Convert.ToBoolean accepts a bool or a string such as "True"; a model value it cannot
            // convert, such as "yes", throws a FormatException.
            if (metadata.Model != null && Convert.ToBoolean(metadata.Model))
            {
                container.Attributes.Add(new KeyValuePair<string, string>("checked", "checked"));
            }
            if (htmlAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in htmlAttributes)
                {
                    // Attributes.Add throws ArgumentException on a key that is already present, so
                    // htmlAttributes must not repeat name, type, or checked when the box is
                    // checked; a null attribute value fails on ToString.
                    container.Attributes.Add(attribute.Key, attribute.Value.ToString());
                }
            }
            // MergeAttribute without replace keeps any existing value, so a value given in
            // htmlAttributes takes precedence over true.
            container.MergeAttribute("value", "true");

            TagBuilder hidden = new TagBuilder("input");
            hidden.MergeAttribute("name", metadata.PropertyName);
            hidden.MergeAttribute("type", "hidden");
            hidden.MergeAttribute("value", "false");

            // The checkbox renders in the default Normal mode as a start and end tag pair, while
            // the hidden input renders self-closing.
            return MvcHtmlString.Create(container.ToString() + hidden.ToString(TagRenderMode.SelfClosing));
        }

        /// <summary>
        /// Queues either a script URL or raw inline script text for RenderJavaScripts, which later
        /// tells the two apart. With onTop each entry goes to index 0, so adding A, then B onTop,
        /// then C onTop gives the order C, B, A.
        /// </summary>
        public static void AddJavaScript(this HtmlHelper htmlHelper, string scriptURL, bool onTop = false)
        {
           //Get the list from the request items
            List<string> viewDataList = htmlHelper.ViewContext.HttpContext.Items[_jSViewDataName] as List<string>;

            //If the list is already in the request items... add new script to the list
            if (viewDataList != null)
            {
                // Contains compares exact, case-sensitive strings, so "a.js" and "A.js" are both
                // kept, while a second identical entry is ignored even when onTop is set.
                if (!viewDataList.Contains(scriptURL))
                {
                    if (onTop)
                    {
                        viewDataList.Insert(0, scriptURL);
                    }
                    else
                    {
                        viewDataList.Add(scriptURL);
                    }
                   
                }
            }
            else
            {
                //List is not in the request items, so create a new one, add the script, then store the list
                viewDataList = new List<string>();
                // The first entry of a request is added the same way whatever onTop is, since the
                // list starts empty.
                viewDataList.Add(scriptURL);
                // Items lives only for the current request, so scripts added in one request never
                // appear in another.
                htmlHelper.ViewContext.HttpContext.Items.Add(_jSViewDataName, viewDataList);
            }

        }



        /// <summary>
        /// Meant to be called once per JavaScriptSourceEnum value: File prints the entries that
        /// count as files as src tags, and Inline prints every other entry as a script body, each
        /// in queued order.
        /// </summary>
        public static MvcHtmlString RenderJavaScripts(this HtmlHelper HtmlHelper, JavaScriptSourceEnum source)
        {
            //This will store the scripts contained in the request items
            StringBuilder stringBuilder = new StringBuilder();

            //Get the list for scripts...
            List<string> viewDataList = HtmlHelper.ViewContext.HttpContext.Items[_jSViewDataName] as List<string>;

            //if there is at least one in the list, then process each script
            if (viewDataList != null)
            {
                foreach (var scriptUrl in viewDataList)
                {
                    // The text after the last dot decides the kind: "~/Scripts/app.js" gives "js"
                    // and counts as a file, while "/app.js?v=2" gives "js?v=2" and counts as
                    // inline. With no dot, LastIndexOf returns -1 and the whole string is
                    // compared. The comparison is case-sensitive, so ".JS" counts as inline; the
                    // one exact URL on this line counts as a file.
                    bool isFile = (scriptUrl.Substring(scriptUrl.LastIndexOf('.') + 1) == "js") || (scriptUrl == "https://www.google.com/jsapi");
                    
                    //Return all scripts that are Files
                    if (isFile && source == JavaScriptSourceEnum.File) 
                    {
                        // The entry is written without HTML encoding, so it appears in the page
                        // exactly as it was queued.
                        stringBuilder.AppendLine(String.Format("<script type=\"text/javascript\" src=\"{0}\"></script>", scriptUrl));
                    }
                    else if (source == JavaScriptSourceEnum.Inline && !isFile)//Return all scripts passed in as inline
                    {
                        // Inline text is placed verbatim inside the script element.
                        stringBuilder.AppendLine(String.Format("<script type=\"text/javascript\">{0}</script>", scriptUrl));
                    }

                }
            }

            // Returns empty markup when nothing was queued or no entry matches the requested
            // source.
            return MvcHtmlString.Create(stringBuilder.ToString());
        }


        /// <summary>
        /// Works like AddJavaScript without an onTop option: duplicates are ignored, and
        /// stylesheets keep the order in which they were first added.
        /// </summary>
        public static void AddStyle(this HtmlHelper htmlHelper, string styleURL)
        {
            //Get the list from the request items
            List<string> viewDataList = htmlHelper.ViewContext.HttpContext.Items[_styleViewDataName] as List<string>;

            //If the list is already in the request items... add new style to the list
            if (viewDataList != null)
            {
                if (!viewDataList.Contains(styleURL))
                {
                    viewDataList.Add(styleURL);
                }
            }
            else
            {
                //List is not in the request items, so create a new one, add the styles, then store the list
                viewDataList = new List<string>();
                viewDataList.Add(styleURL);
                htmlHelper.ViewContext.HttpContext.Items.Add(_styleViewDataName, viewDataList);
            }

        }



        /// <summary>
        /// Prints one link element per queued stylesheet, in list order, with the URL inserted
        /// unencoded.
        /// </summary>
        public static MvcHtmlString RenderStyles(this HtmlHelper htmlHelper)
        {
            //This will store the styles contained in the request items
            StringBuilder stringBuilder = new StringBuilder();

            //Get the list for styles...
            List<string> viewDataList = htmlHelper.ViewContext.HttpContext.Items[_styleViewDataName] as List<string>;

            //if there is at least one in the list, then process each style
            if (viewDataList != null)
            {
                foreach (var stylesheet in viewDataList)
                {
                    stringBuilder.AppendLine(String.Format("<link href=\"{0}\" rel=\"stylesheet\" type=\"text/css\" />", stylesheet));
                }
            }

            return MvcHtmlString.Create(stringBuilder.ToString());
        }

        /// <summary>
        /// Builds the top-level navigation as a nested ul and caches the resulting string in the
        /// session under AppMenu. Once it is cached, the addChildren and session arguments of later
        /// calls have no effect until that session value is cleared.
        /// </summary>
        public static MvcHtmlString MainAppMenu(this HtmlHelper html, SessionInfo session, bool addChildren = true)
        {
            MvcHtmlString s;
            string menuString = String.Empty;
            if (HttpContext.Current.Session["AppMenu"] != null)
            {
                menuString = (string)HttpContext.Current.Session["AppMenu"];
                s = new MvcHtmlString(menuString);
                return s;
            }
            TagBuilder container = null;
            container = new TagBuilder("ul");
            // Keeps only active, non-public items other than MYACCOUNT. PROJECTS is treated as a
            // top-level entry even when it has a parent, and top-level entries are sorted by
            // DisplayOrder.
            var fullMenu = UIHelper.GetMenu(session).Where(m => !m.InActive && !m.IsPublic && m.Id != (int)MenuEnum.MYACCOUNT);
            var parents = fullMenu.Where(m => !m.ParentId.HasValue || m.Id == (int)MenuEnum.PROJECTS ).OrderBy(o => o.DisplayOrder);

            foreach (var parent in parents)
            {
                // Record types come from the unfiltered menu, so inactive or public children with
                // a non-zero RecordTypeId still decide whether this parent appears.
                var types = UIHelper.GetMenu(session).Where(sm => sm.ParentId == parent.Id && sm.RecordTypeId != 0).Select(sm => (int)sm.RecordTypeId).ToList();
                if (CheckSubmenuTypeRights(types, session.RoleId))
                {
                    // Renders the parent together with its subtree from the filtered list; the
                    // children themselves get no rights check of their own.
                    TagBuilder tag = AppMenuRecursion(html, parent, fullMenu, addChildren);
                    container.InnerHtml += tag.ToString();
                }
            }
            s = MvcHtmlString.Create(container.ToString());
            menuString = s.ToString();
            HttpContext.Current.Session["AppMenu"] = menuString;
            return s;
        }

        /// <summary>
        /// Returns true when the list is empty, so a parent with no typed children is always shown.
        /// Otherwise it returns true only when some type's module is active and the role has any
        /// permission on it. For example, with types a and b, where a's module is inactive and b is
        /// active but has no permission, the result is false. The loop stops at the first type that
        /// grants access.
        /// </summary>
        private static bool CheckSubmenuTypeRights(List<int> types, int roleId)
        {
            bool retVal = true;
            if (types.Count > 0)
            {
                retVal = false;
                foreach (var tid in types)
                {
                    var rt = FenneNix.DataServiceHelper.GetRecordType(tid);
                    if(UIHelper.IsModuleActive(rt))
                    {
                        retVal = SessionHelper.UserHasAnyPermission(roleId, rt);
                        if (retVal)
                            break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Lists the CreateNew items the role may add or edit, cached in the session under a fixed
        /// key that does not include the language, so the first rendering's labels persist for the
        /// rest of the session.
        /// </summary>
        public static MvcHtmlString CreateNewSideMenu(this HtmlHelper html, SessionInfo session)
        {

            MvcHtmlString s;
            string menuString = String.Empty;
            if (HttpContext.Current.Session["CreateNewSideMenu"] != null)
            {
                menuString = (string)HttpContext.Current.Session["CreateNewSideMenu"];
                s = new MvcHtmlString(menuString);
                return s;
            }

            TagBuilder container = null;
            container = new TagBuilder("ul");
            var items = UIHelper.GetMenu(session).Where(m => !m.InActive && !m.IsPublic && m.SubGrouping == "CreateNew").OrderBy(o => o.DisplayOrder);

            foreach (var item in items)
            {
                var recordType = FenneNix.DataServiceHelper.GetRecordType(item.RecordTypeId);

                if(SessionHelper.UserCanAddOrEdit(session.RoleId, true, recordType))
                {
                    TagBuilder tagItem = new TagBuilder("li");
                    tagItem.MergeAttribute("menuId", item.Id.ToString());

                    TagBuilder tagLink = new TagBuilder("a");
                    // GenerateContentUrl resolves the "~/" prefix against the application root:
                    // with the application at "/app" and the Uri "Orders/Create", the result is
                    // "/app/Orders/Create".
                    tagLink.MergeAttribute("href", UrlHelper.GenerateContentUrl("~/" + item.Uri, html.ViewContext.HttpContext));
                    // Resource names are built as D_ plus the menu id for the tooltip and C_ plus
                    // the id for the text, so id 42 gives D_42 and C_42; the stored Description or
                    // Caption is passed along with each name.
                    tagLink.MergeAttribute("title", UIHelper.GetResourceString("D_" + item.Id.ToString(), typeof(Resources.AppMenuLabels), item.Description));
                    // The link's CSS class is the lower-cased RecordTypeEnum name for the item's
                    // record type, which lets styles target each type.
                    tagLink.MergeAttribute("class", EnumHelper<RecordTypeEnum>.ParseInt(item.RecordTypeId).ToString().ToLower());
                    // InnerHtml is assigned without encoding, so markup inside a resource string
                    // renders as HTML.
                    tagLink.InnerHtml = UIHelper.GetResourceString("C_" + item.Id.ToString(), typeof(Resources.AppMenuLabels), item.Caption);

                    tagItem.InnerHtml = tagLink.ToString();
                    container.InnerHtml += tagItem.ToString();
                }

            }
            s = MvcHtmlString.Create(container.ToString());
            menuString = s.ToString();
            HttpContext.Current.Session["CreateNewSideMenu"] = menuString;
            return s;
        }

        /// <summary>
        /// Same shape as CreateNewSideMenu, but for OpenList items gated by UserCanView, and cached
        /// per language under a key such as OpenListSideMenu_ followed by the current language, so
        /// switching language builds a new menu.
        /// </summary>
        public static MvcHtmlString OpenListSideMenu(this HtmlHelper html, SessionInfo session)
        {
            MvcHtmlString s;
            string currentLanguage = FenneNix.ReflectionHelper.GetSupportedLanguage();
            string menuKeyName = string.Format("OpenListSideMenu_{0}", currentLanguage);
            string menuString = String.Empty;
            if (HttpContext.Current.Session[menuKeyName] != null)
            {
                menuString = (string)HttpContext.Current.Session[menuKeyName];
                s = new MvcHtmlString(menuString);
                return s;
            }

            TagBuilder container = null;
            container = new TagBuilder("ul");
            var items = UIHelper.GetMenu(session).Where(m => !m.InActive && !m.IsPublic && m.SubGrouping == "OpenList").OrderBy(o => o.DisplayOrder);

            foreach (var item in items)
            {
                var recordType = FenneNix.DataServiceHelper.GetRecordType(item.RecordTypeId);
                if (SessionHelper.UserCanView(session.RoleId, recordType))
                {
                    TagBuilder tagItem = new TagBuilder("li");
                    tagItem.MergeAttribute("menuId", item.Id.ToString());

                    TagBuilder tagLink = new TagBuilder("a");
                    tagLink.MergeAttribute("href", UrlHelper.GenerateContentUrl("~/" + item.Uri, html.ViewContext.HttpContext));
                    tagLink.MergeAttribute("title", UIHelper.GetResourceString("D_" + item.Id.ToString(), typeof(Resources.AppMenuLabels), item.Description));
                    tagLink.MergeAttribute("class", EnumHelper<RecordTypeEnum>.ParseInt(item.RecordTypeId).ToString().ToLower());
                    tagLink.InnerHtml = UIHelper.GetResourceString("C_" + item.Id.ToString(), typeof(Resources.AppMenuLabels), item.Caption);

                    tagItem.InnerHtml = tagLink.ToString();
                    container.InnerHtml += tagItem.ToString();
                }
            }
            s = MvcHtmlString.Create(container.ToString());
            menuString = s.ToString();
            HttpContext.Current.Session[menuKeyName] = menuString;
            return s;
        }

        /// <summary>
        /// Builds one li containing a link, made of an optional image followed by the label. When
        /// addChildren is set, it adds a nested ul whose items come from calling this method again
        /// on every entry in menus whose ParentId equals this item's Id. The depth of the nesting
        /// follows the ParentId chains.
        /// </summary>
        private static TagBuilder AppMenuRecursion(HtmlHelper html, FenneNix.Menu parent, IEnumerable<FenneNix.Menu> menus, bool addChildren)
        {
            TagBuilder item = new TagBuilder("li");
            item.MergeAttribute("menuId", parent.Id.ToString());

            TagBuilder tagLink = new TagBuilder("a");
            tagLink.MergeAttribute("href",  UrlHelper.GenerateContentUrl("~/"+ parent.Uri, html.ViewContext.HttpContext));
            tagLink.MergeAttribute("title", UIHelper.GetResourceString("D_" + parent.Id.ToString(), typeof(Resources.AppMenuLabels), parent.Description));
            var menuLabel = UIHelper.GetResourceString("C_" + parent.Id.ToString(), typeof(Resources.AppMenuLabels), parent.Caption);
            if(!string.IsNullOrEmpty(parent.ImageUri))
            {
                TagBuilder tagImage = new TagBuilder("img");
                tagImage.MergeAttribute("src", UrlHelper.GenerateContentUrl("~/" + parent.ImageUri, html.ViewContext.HttpContext));
                tagImage.MergeAttribute("alt", menuLabel);
                // The image's CSS class depends on SystemVariables.IsSaaS, so the two deployment
                // modes can style menu icons differently.
                tagImage.MergeAttribute("class", FenneNix.SystemVariables.IsSaaS ? "order_time_img" : "all_order_img");

                tagLink.InnerHtml += tagImage.ToString();
            }
            // The label is appended after the image, so the icon comes before the text inside the
            // link.
            tagLink.InnerHtml += menuLabel;
            item.InnerHtml = tagLink.ToString();

            if (addChildren)
            {
                var children = menus.Where(m => m.ParentId == parent.Id);
                // When there are no children, no empty ul is added. Children keep the order they
                // have in menus, with no DisplayOrder sort at this level.
                if (children.Count() > 0)
                {
                    TagBuilder tagContainer = new TagBuilder("ul");
                    foreach (var child in children)
                    {
                        TagBuilder tag = AppMenuRecursion(html, child, menus, addChildren);
                        tagContainer.InnerHtml += tag.ToString();
                    }

                    item.InnerHtml += tagContainer.ToString();
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a breadcrumb by walking ParentId links upward from model.MenuId and prepending
        /// each ancestor. The current item is unlinked text after an arrow image. It returns an
        /// empty string for MenuId NONE, for an id not found in the menu, or for a top-level item.
        /// For example, with C under B under A, where none is a detail page, the output is A, then
        /// an arrow span, then B, then an arrow span followed by C.
        /// </summary>
        public static MvcHtmlString BreadCrumb(this HtmlHelper html, AppPageModel model)
        {
            TagBuilder container = null;
            if (model.MenuId != (int)MenuEnum.NONE)
            {
                var menus = UIHelper.GetMenu(model.AppSession);
                TagBuilder tagImage = new TagBuilder("img");
                tagImage.MergeAttribute("src", UrlHelper.GenerateContentUrl("~/content/webimages/breadcrumb_arrow.png", html.ViewContext.HttpContext));
                tagImage.MergeAttribute("alt", Resources.MiscLabels.Arrow);
                // The lookup uses the unfiltered menu, so inactive or public ancestors can still
                // appear in the trail.
                var menu = menus.Where(m => m.Id == model.MenuId);
                if (menu.Count() != 0)
                {
                        Menu parentMenu = menu.FirstOrDefault();
                    if (parentMenu.ParentId.HasValue)
                    {
                        container = new TagBuilder("div");
                        container.AddCssClass("breadcrumb");
                        container.InnerHtml = "<span>"+ tagImage.ToString() + UIHelper.GetResourceString("C_" + parentMenu.Id.ToString(), typeof(Resources.AppMenuLabels), parentMenu.Caption) + "</span>";
                        while (parentMenu != null)
                        {
                            // An item listed as its own parent stops the walk here, and the lookup
                            // below also skips such items.
                            if (parentMenu.Id == parentMenu.ParentId && parentMenu.ParentId != null)
                            {
                                break;
                            }
                            else
                            {
                                menu = menus.Where(m => m.Id != m.ParentId && m.Id == parentMenu.ParentId);
                                if (menu.Count() != 0)
                                {
                                    parentMenu = menu.FirstOrDefault();
                                    TagBuilder tagLink = new TagBuilder("a");
                                    string stringId = "";
                                    // the following stops rendering the create and lists in breadcrumb
                                    if (parentMenu.IsDetailPage)
                                    {
                                        // Detail pages get no link or arrow. The walk stops at
                                        // them only when they are roots or are PROJECTS under
                                        // SELECTCOMPANY; otherwise it continues to their parent.
                                        if(parentMenu.ParentId == null)
                                        {
                                            parentMenu = null;
                                        }
                                        else if (parentMenu.ParentId == (int)MenuEnum.SELECTCOMPANY && parentMenu.Id == (int)MenuEnum.PROJECTS) 
									    {
                                            parentMenu = null;
                                        }
                                    }
                                    else
                                    {
                                        tagLink.MergeAttribute("href", UrlHelper.GenerateContentUrl("~/" + parentMenu.Uri + (stringId.Length == 0 ? "" : "/" + stringId), html.ViewContext.HttpContext));
                                        tagLink.MergeAttribute("title", UIHelper.GetResourceString("D_" + parentMenu.Id.ToString(), typeof(Resources.AppMenuLabels), parentMenu.Description));
                                        tagLink.InnerHtml = UIHelper.GetResourceString("C_" + parentMenu.Id.ToString(), typeof(Resources.AppMenuLabels), parentMenu.Caption);
                                        // Ancestors are prepended, so the root ends up leftmost
                                        // and the current item rightmost.
                                        container.InnerHtml = tagLink.ToString() + container.InnerHtml;
                                        if (parentMenu.ParentId == null)
                                        {
                                            parentMenu = null;
                                        }
                                        else if (parentMenu.ParentId == (int)MenuEnum.SELECTCOMPANY && parentMenu.Id == (int)MenuEnum.PROJECTS)
                                        {
                                            // PROJECTS under SELECTCOMPANY ends the trail even
                                            // though it has a parent, which keeps SELECTCOMPANY
                                            // out of the breadcrumb.
                                            parentMenu = null;
                                        }
                                        else
                                        {
                                            // An arrow span goes before this ancestor only when
                                            // the walk continues, so no arrow precedes the first
                                            // link.
                                            container.InnerHtml = "<span>" + tagImage.ToString() + "</span>" + container.InnerHtml;
                                        }
                                    }
                                }
                                else
                                {
                                    // An ancestor that cannot be found ends the walk and keeps
                                    // what has been built so far.
                                    parentMenu = null;
                                }
                            }
                        }
                    }
                }
            }
            if (container == null)
                return MvcHtmlString.Create("");
            else
                return MvcHtmlString.Create(container.ToString());
        }

        /// <summary>
        /// Renders a GET form with a single submit button whose action is the routed URL. Because
        /// the method is GET, browsers rebuild the query string from the form fields on submit, so
        /// route values that ended up in the query string are not sent.
        /// </summary>
        public static MvcHtmlString ActionButton(this HtmlHelper helper, string value, string action, string controller, object routeValues)
        {
            var urlHelper = new System.Web.Mvc.UrlHelper(helper.ViewContext.RequestContext);
            string url = urlHelper.Action(action, controller, routeValues);

            var form = new TagBuilder("form") { Attributes = { { "method", "get" }, { "action", url } } };

            var input = new TagBuilder("input");
            input.Attributes.Add("type", "submit");
            input.Attributes.Add("value", value);

            form.InnerHtml = input.ToString(TagRenderMode.SelfClosing);

            return MvcHtmlString.Create(form.ToString());
        }

        /// <summary>
        /// Uses Caption as the text key when it is set, and the Type name otherwise, then looks
        /// that key up in MiscLabels. Edit, Add, Delete, Config and Action render an icon with that
        /// text as alt. For example, Delete with no caption gives the remove icon with its alt text
        /// taken from MiscLabels for "Delete", and Add uses the clone icon. Any other type returns
        /// the text itself, unencoded.
        /// </summary>
        public static MvcHtmlString ActionImage(this HtmlHelper html, FenneNix.LinkInfo link)
        {
            string value = link.Type.ToString();
            if (!String.IsNullOrEmpty(link.Caption))
                value = link.Caption;
            string resString = UIHelper.GetDynamicResource("MiscLabels", value, value);
            if (link.Type == FenneNix.LinkInfoTypeEnum.Edit || link.Type == FenneNix.LinkInfoTypeEnum.Add || link.Type == FenneNix.LinkInfoTypeEnum.Delete
                || link.Type == FenneNix.LinkInfoTypeEnum.Config || link.Type == FenneNix.LinkInfoTypeEnum.Action)
            {
                string url = "~/content/webimages/edit_icon.png";
                if (link.Type == FenneNix.LinkInfoTypeEnum.Delete)
                    url = "~/content/webimages/remove_icon.png";
                else if (link.Type == FenneNix.LinkInfoTypeEnum.Config)
                    url = "~/content/webimages/config_icon.png";
                else if (link.Type == FenneNix.LinkInfoTypeEnum.Add)
                    url = "~/content/webimages/clone_icon.png";
                else if (link.Type == FenneNix.LinkInfoTypeEnum.Action)
                    url = "~/content/webimages/re_run_icon_gray_14px.png";
                var img = new TagBuilder("img") { Attributes = { { "src", UrlHelper.GenerateContentUrl(url, html.ViewContext.HttpContext) }, { "alt", resString } } };
                return MvcHtmlString.Create(img.ToString());
            }
            else
                return MvcHtmlString.Create(resString);
        }

        /// <summary>
        /// Wraps the output of TagsHelper.DataList for the named property in a div carrying the
        /// single-property-display class.
        /// </summary>
        public static MvcHtmlString DisplayListHelper(this HtmlHelper html, object data, string propertyName, IDictionary<string, object> htmlAttributes = null)
        {
            var div = new TagBuilder("div") { Attributes = { { "class", "single-property-display" } }, InnerHtml = TagsHelper.DataList(data, propertyName).ToString() };
            return MvcHtmlString.Create(div.ToString());
        }
    }
}
