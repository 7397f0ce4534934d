/*
 * Editor model for a form container on a form template's design tab. The constructor keeps only
 * the template's id as ParentId. LoadData and LoadDisplayContainers have empty bodies, so LoadAll
 * in practice loads the property units and the theme lookup list only. roleRight always reports
 * Edit.
 */
using FenneNix;

using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    public class FormContainerEditModelDesignTab : GenericEditorModel<FormContainer>, IEditModelExtention
    {
        public FormContainerEditModelDesignTab(FormTemplate parent)
            : base(RecordTypeEnum.FormContainer, false)
        {
            this.ParentId = parent.Id;
        }

        public List<DisplayContainer> DisplayContainers
        {
            get;
            set;
        }

        #region Methods
        public void LoadDisplayContainers()
        {
        }
        #endregion

        #region Overrides
        public override void LoadData(int id)
        {
        }
        #endregion

        #region Properties

        public int ParentId
        {
            get;
            set;
        }

        public string TabRecordType
        {
            get;
            set;
        }

        public object Role { get; set; }

        public IGenericEditor Editor
        {
            get;
            set;
        }

        public RoleRightsEnum roleRight
        {
            get { return RoleRightsEnum.Edit; }
        }

        public ITabContainer Tab
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Property units are loaded first, and the empty container and data steps follow the
        /// lookup list. No container data is read, so the id argument has no effect.
        /// </summary>
        public void LoadAll(int id)
        {
            this.LoadPropertyUnits(LayoutTypeEnum.Details);
            this.LoadDisplayContainers();
            this.LoadLookupLists();
            this.LoadData(id);
        }

        public override void LoadLookupLists()
        {
            var _themes = (new ThemeService(AppSession)).List().Select(p => new SelectListItem { Value = p.Id.ToString(), Text = p.Name });
            // Theme ids become the option values and theme names the visible text, under the key
            // "Theme.ThemeType".
            LookupLists.Add("Theme.ThemeType", _themes);
        }
    }
}
