/*
 * Backs an editor tab for a label template's saved label sizes. The constructor takes the parent
 * template's id and grants view or edit rights depending on whether that template is custom.
 * LoadAll runs the loaders in a set sequence. The lookup lists expose saved sizes and units of
 * measurement as select items.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELVODEX
{
	public class LabelContainerEditModelDesignTab : GenericEditorModel<FenneNix.SavedLabelSize>, IEditModelExtention
	{
		private FenneNix.LabelTemplate parentLabelTemplate;

		public LabelContainerEditModelDesignTab(FenneNix.LabelTemplate parent) : base(FenneNix.RecordTypeEnum.DisplayContainer, false)
		{
			this.ParentId = parent == null ? 0 : parent.Id;
			// A null parent becomes a new template so the IsCustom check below still has an
			// object, while ParentId stays 0.
			this.parentLabelTemplate = parent == null ? new FenneNix.LabelTemplate() : parent;

			// Non-custom templates are only viewable here; custom ones are editable.
			if (parentLabelTemplate.IsCustom == false)
			{
				roleRight = FenneNix.RoleRightsEnum.View;
			}
			else
			{
				roleRight = FenneNix.RoleRightsEnum.Edit;
			}
		}

		public List<FenneNix.DisplayContainer> DisplayContainers { get; set; }

		public void LoadDisplayContainers()
		{
		}

		public override void LoadData(int id)
		{
		}

		#region IEditModelExtention
		public int ParentId { get; set; }
		public string TabRecordType { get; set; }
		public object Role { get; set; }
		public IGenericEditor Editor { get; set; }
		public FenneNix.RoleRightsEnum roleRight { get; set; }
		public FenneNix.ITabContainer Tab { get; set; }
		#endregion IEditModelExtention

		public void LoadAll(int id)
		{
			LoadPropertyUnits(FenneNix.LayoutTypeEnum.Printed);
			LoadDisplayContainers();
			LoadLookupLists();
			LoadData(id);
		}

		public override void LoadLookupLists()
		{
			var templates = new FenneNix.SavedLabelSizeService(AppSession).List();
			// Each saved size becomes an item whose value is its Id as text and whose label is its
			// Name.
			LookupLists.Add("Templates", templates.Select(t => new System.Web.Mvc.SelectListItem() { Value = t.Id.ToString(), Text = t.Name }));

			var uomItems = EnumHelper<FenneNix.UnitOfMeasurementEnum>.GetSelectList(null);
			LookupLists.Add("UnitOfMeasurement", uomItems);
		}
	}
}
