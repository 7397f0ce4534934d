/*
 * Holds the data for a read-only display of one record of type T. Each constructor throws if the
 * session's role may not view the record type, so an instance exists only for permitted roles.
 * PrepareModel loads the custom field schema and builds property units from it. It must run before
 * GetUnit, which searches those units. LoadData gives a new T for id 0 and otherwise loads the
 * record through the service for Type. SetShowEdit hides editing for an inactive menu and
 * otherwise asks the role's add or edit rights.
 */
using System.Collections.Generic;
using System.Linq;
using FenneNix;

namespace ELVODEX

{
	public class NCDisplayModel<T> : AppPageModel, IDisplayModel where T : new()
	{
		/// <summary>
		/// The second base argument is false only for the XChart type. A non-empty message from the
		/// view check becomes the exception text.
		/// </summary>
		public NCDisplayModel(RecordTypeEnum type) : base(false, type != RecordTypeEnum.XChart)
		{
			var msg = SessionHelper.GetCheckRoleViewMsg(AppSession.RoleId, type);
			if (msg.Length > 0)
			{
				throw new System.Exception(msg);
			}
			Type = type;
			ShowEdit = true;
		}
		/// <summary>
		/// Same checks as above, but forJason is passed to the base instead of false.
		/// </summary>
		public NCDisplayModel(RecordTypeEnum type, bool forJason) : base(forJason, type != RecordTypeEnum.XChart)
		{
			var msg = SessionHelper.GetCheckRoleViewMsg(AppSession.RoleId, type);
			if (msg.Length > 0)
			{
				throw new System.Exception(msg);
			}
			Type = type;
			ShowEdit = true;
		}
		public List<FenneNix.DisplayContainer> DisplayContainers { get; set; }
		public RecordTypeEnum Type { get; set; }
		public List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }
		public List<PropertyUnit> PropertyUnits { get; set; }
		public List<LinkInfo> Links { get; set; }
		public bool ShowEdit { get; set; }
		public int SavedLayoutId { get; set; }
		public T Data { get; set; }
		/// <summary>
		/// Loads the content, either from the database or set a new data object for a new record.
		/// </summary>
		/// <param name="id">Record id</param>
		public virtual void LoadData(int id)
		{
			// Id 0 means a new record, so a default T is created without calling any service.
			if (id == 0)
			{
				Data = new T(); return;
			}
			var service = DataServiceHelper.GetService(Type, AppSession);
			Data = service.Load(id);
		}

		public virtual void PrepareModel()
		{
			var service = DataServiceHelper.GetService(Type, AppSession);

			var cfService = new CustomFieldDataService(AppSession);
			CustomFieldDefinitions = cfService.LoadCustomFieldSchema(false, service.TableName);

			// Property units for the Details layout are built from the custom field definitions
			// loaded just above, so that load must come first.
			PropertyUnits = SessionHelper.GetPropertyUnits(Type, LayoutTypeEnum.Details, CustomFieldDefinitions);

			DisplayContainers = new List<DisplayContainer>();
		}

		public PropertyUnit GetUnit(string propertyName)
		{
			// Returns the first unit whose Key matches exactly, or null when none does.
			return PropertyUnits.Where(p => p.Key == propertyName).FirstOrDefault();
		}
		public List<FenneNix.FormTemplate> Templates
		{
			get;
			set;
		}

		public List<FenneNix.LabelTemplate> LabelTemplates
		{
			get;
			set;
		}
		public virtual void SetShowEdit(Menu menu, bool isNewRecord = false)
		{
			// An inactive menu hides editing whatever rights the role has.
			if (menu.InActive)
			{
				ShowEdit = false;
				return;
			}
			ShowEdit = SessionHelper.UserCanAddOrEdit(AppSession.RoleId, isNewRecord, Type);
		}
	}
}
