/*
 * Edits one lot or serial record. LoadAll checks the role for a new or existing record, loads the
 * editor's property units and display containers, then loads the record by id. SaveData rebuilds
 * the record from the posted form and its custom fields, then saves it and returns its id. On an
 * update, properties the role may not edit are kept out of the save.
 */
namespace ELVODEX
{
	public class LotOrSerialEditModel : GenericEditorModel<FenneNix.LotOrSerial>, IEditModelExtention
	{
		public LotOrSerialEditModel() : base(FenneNix.RecordTypeEnum.LotOrSerial)
		{
			MenuId = MenuConst.LOTSERIAL_EDIT;
		}
		public System.Collections.Generic.List<FenneNix.DisplayContainer> DisplayContainers
		{
			get;
			set;
		}
		public int ItemId { get; set; }
		public override void LoadData(int id)
		{
			var service = new FenneNix.LotOrSerialService(AppSession);
			Data = service.Load(id);
		}
		public override void LoadLookupLists()
		{
		}
		public void LoadDisplayContainers()
		{
			var model = new ELVODEX.LayoutEditorModel();
			DisplayContainers = model.GetDisplayContainer(Type, FenneNix.LayoutTypeEnum.Editor, PropertyUnits, Data);

		}
		public override int SaveData(System.Web.Mvc.FormCollection formCollection)
		{
			GetCustomFieldSchema();

			// Start from an empty record, so only the posted form values and the freshly set-up
			// custom fields reach the save; values loaded earlier are not carried over.
			Data = new FenneNix.LotOrSerial();//Reset data object
			var service = new FenneNix.LotOrSerialService(AppSession);

			var cfService = new FenneNix.CustomFieldDataService(AppSession);
			Data.CustomFields = cfService.SetupCustomFields(service.TableName, CustomFieldDefinitions);

			FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

			// The id comes from the parsed form: a nonzero id is an update and gets the role's
			// excluded edit properties, while a new record (id 0) gets none.
			if (Data.Id != 0)
			{
				var exludes = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, FenneNix.RoleRightsEnum.Edit);
				service.ExcludeProperties = exludes == null ? null : exludes.ToArray();
			}

			service.ShareConnection(null);
			Data = service.Save(Data);

			return Data.Id;
		}

		public void LoadAll(int id)
		{
			// The argument is true only for a new record, when id is 0.
			CheckRole(id == 0);
			LoadLookupLists();
			LoadPropertyUnits(FenneNix.LayoutTypeEnum.Editor);
			LoadDisplayContainers();
			LoadData(id);
		}


		#region child form
		/// <summary>
		/// When loading the item editor as a child form (contained on partner editors), it needs to know the id of the partner
		/// llItem record.
		/// </summary>
		public int ParentId
		{
			// ParentId and ItemId share one value, so setting either changes both, and IsChildForm
			// is true for any nonzero value.
			get { return ItemId; }
			set { ItemId = value; }
		}

		public bool IsChildForm
		{
			get { return ParentId != 0; }
		}

		#endregion child form
	}
}
