/*
 * Edit model for ItemCustomer records, driven by LoadAll for display and by SaveData on post.
 * LoadAll checks the role, then loads property units and builds the tab layout from them, then
 * loads the record, or a new one with blank custom fields when id is 0. SaveData builds a fresh
 * record, fills it from the posted form using the custom field schema, saves it through
 * ItemCustomerService and returns the saved record's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using FenneNix.Resources;
using ELVODEX.Resources;
using System.Web.Mvc;

namespace ELVODEX
{
	public partial class ItemCustomerEditModel : GenericEditorModel<ItemCustomer>, IEditModelExtention
	{
		public ItemCustomerEditModel ()
			: base (RecordTypeEnum.ItemCustomer, true)
		{
		}
		public int ParentId { get; set; }
		public List<DisplayContainer> DisplayContainers { get; set; }

		#region Methods
		public override void LoadData (int id)
		{
			ItemCustomerService s = new ItemCustomerService (AppSession);

			Data = new ItemCustomer ();
			
			// An id of 0 means a new record, so custom fields are set up from the definitions
			// instead of being loaded from storage.
			if (id == 0)
			{
				CustomFieldDataService cfs = new CustomFieldDataService (AppSession);
				Data.CustomFields = cfs.SetupCustomFields (s.TableName, CustomFieldDefinitions, false);
			}
			else
			{
				Data = s.Load (id);
			}
		}

		public override void LoadLookupLists ()
		{
		}

		/// <summary>
		/// Builds one tab container with a General tab, holding three fixed properties in column 1,
		/// rows 1 to 3, and a Custom tab.
		/// </summary>
		public void LoadDisplayContainers ()
		{
			DisplayContainers = new List<DisplayContainer> ();

			TabsContainer tabsContainer1 = new TabsContainer();
			tabsContainer1.DisplayOrder = 2;
			tabsContainer1.Tabs = new List<ITabContainer>();
			PropertiesContainer propertiesContainer;

			PropTabContainer tabContainer1 = new PropTabContainer() { Id = Type.ToString () + "General;", DisplayOrder = 1, Caption = MiscLabels.General };

				propertiesContainer = new PropertiesContainer();
				propertiesContainer.DisplayUnits = new List<DisplayUnit> ();
				propertiesContainer.DisplayUnits.Add (new DisplayProperty() { Column = 1, Row = 1, PropertyName = "CustomerRef" });
				propertiesContainer.DisplayUnits.Add (new DisplayProperty() { Column = 1, Row = 2, PropertyName = "CustomerPartNo" });
				propertiesContainer.DisplayUnits.Add (new DisplayProperty() { Column = 1, Row = 3, PropertyName = "Note" });
				tabContainer1.PropertiesContainers.Add(propertiesContainer);
				tabsContainer1.Tabs.Add(tabContainer1);
				
			PropTabContainer tabContainer2 = new PropTabContainer() { Id = Type.ToString () + "Custom", DisplayOrder = 2, Caption = MiscLabels.Custom };

				propertiesContainer = new PropertiesContainer();
				propertiesContainer.DisplayUnits = new List<DisplayUnit> ();
				int row = 1;
				// The Custom tab gets one row per property unit whose parent is CustomFields,
				// numbered from 1, so it is empty unless LoadPropertyUnits has already run.
				foreach (PropertyUnit propertyUnit in PropertyUnits.Where (x => x.ParentProperty == "CustomFields"))
				{
					propertiesContainer.DisplayUnits.Add (new DisplayProperty() { Column = 1, Row = row, PropertyName = propertyUnit.Key });
					row += 1;
				}
				tabContainer2.PropertiesContainers.Add(propertiesContainer);
				tabsContainer1.Tabs.Add(tabContainer2);

			DisplayContainers.Add (tabsContainer1);
		}

		public override int SaveData (FormCollection formCollection)
		{
			int id;
			object s = null;

			// The custom field schema is loaded first because CustomFieldDefinitions is used both
			// to set up the new record's custom fields and to parse the form.
			GetCustomFieldSchema ();

			Data = new ItemCustomer ();
			// s is held as object, so TableName and Save are bound at runtime through dynamic.
			s = new ItemCustomerService (AppSession);
			CustomFieldDataService cfs = new CustomFieldDataService (AppSession);
			Data.CustomFields = cfs.SetupCustomFields (((dynamic)s).TableName, CustomFieldDefinitions);

			FormParsingHelper.ParseFormsCollection (Data, formCollection, CustomFieldDefinitions);
			
			Data = ((dynamic)s).Save (Data);
			// The Id is read from the record returned by Save, not from the one built from the
			// form.
			id = Data.Id;

			return id;
		}

		public void LoadAll (int id)
		{
			// The check is told whether this is a new record (id 0) or an edit.
			CheckRole (id == 0);

			LoadLookupLists ();

			// Property units must load before LoadDisplayContainers, which reads them to build the
			// Custom tab.
			LoadPropertyUnits (LayoutTypeEnum.Editor);

			LoadDisplayContainers ();

			LoadData (id);

		}
		#endregion
	}
}
