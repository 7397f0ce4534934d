/*
 * Backs the admin editor for relations between items. LoadLookupLists offers one "RelatedItemType"
 * choice per ItemRelationTypeEnum value, LoadDisplayContainers places the related item,
 * description and type in one column, and SaveData builds a new relation purely from the posted
 * form and saves it. LoadAll runs the role check, lookups and layout before loading the record.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
	public class ItemRelationEditModel : GenericEditorModel<ItemRelation>, IEditModelExtention
	{

		public ItemRelationEditModel()
				: base(RecordTypeEnum.ItemRelation, true)
		{
		}

		public int ParentId { get; set; }

		public List<DisplayContainer> DisplayContainers { get; set; }

		public override void LoadData(int id)
		{
			var srvc = new ItemRelationService(AppSession);
			// This instance is replaced at once by the service's result.
			Data = new ItemRelation();
			Data = srvc.Load(id);
		}

		public override void LoadLookupLists()
		{
            // Each option shows the enum member name and posts its integer, so a member with value
            // 2 posts "2".
            var relTypes = Enum.GetValues(typeof(ItemRelationTypeEnum)).Cast<ItemRelationTypeEnum>().Select(x=> new SelectListItem { Text = x.ToString(), Value = ((int)x).ToString() });
            LookupLists.Add("RelatedItemType", relTypes);
            
		}

		public void LoadDisplayContainers()
		{
			DisplayContainers = new List<DisplayContainer>();

            var mainPropCont = new PropertiesContainer();
            mainPropCont.DisplayOrder = 1;
            mainPropCont.DisplayUnits = new List<DisplayUnit> 
            { new DisplayProperty { Column=1, Row=1, PropertyName="RelatedItemRef"},
              new DisplayProperty { Column=1, Row=2, PropertyName="Description"},
              new DisplayProperty { Column=1, Row=3, PropertyName="RelatedItemType"}
            };

            DisplayContainers.Add(mainPropCont);

		}

        public override int SaveData(FormCollection formCollection)
        {
            // Declared dynamic, so Save is bound at run time.
            dynamic destinationService;

                GetCustomFieldSchema();
                // A fresh object is used, so nothing from an earlier LoadData carries into the
                // save; only form values fill it.
                Data = new ItemRelation();
                destinationService = new ItemRelationService(AppSession);

                FormParsingHelper.ParseFormsCollection(Data, formCollection);
                Data = destinationService.Save(Data);

            return Data.Id;
        }

		public void LoadAll(int id)
		{
			CheckRole(id == 0);
			LoadLookupLists();
			LoadPropertyUnits(LayoutTypeEnum.FieldsA);
			LoadDisplayContainers();
            LoadData(id);
		}
	}
}
