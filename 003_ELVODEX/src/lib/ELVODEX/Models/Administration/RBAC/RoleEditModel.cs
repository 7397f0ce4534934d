/*
 * Backs the role editor page. LoadAll gathers the role's lookup lists, layout, display containers,
 * stored data, record types and role groups. Clone builds on LoadAll to prepare an unsaved copy.
 * LoadPropertyExceptionLookupList swaps PropertyUnits for one record type's filterable properties
 * and sets Type. GetDisplayPropertyName then depends on that Type to resolve custom field
 * captions.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVODEX
{
    public class RoleEditModel : GenericEditorModel<Role>, IEditModelExtention
    {
        public List<TranType> RecordTypes { get; set; }
        public List<EntityRef> RoleGroups { get; set; }

        /// <summary>
        /// Only this constructor sets the menu, page title and an empty custom field list. The
        /// quick constructor leaves TypeCustomFieldDefinitions null until LoadRecordTypes is called
        /// with an id above zero.
        /// </summary>
        public RoleEditModel() : base(RecordTypeEnum.Role, false)
        {
            this.MenuId = (int)AppMenuEnum.Role;
            this.TypeCustomFieldDefinitions = new List<CustomFieldDefinition>();
            this.PageTitle = Resources.AppMenuLabels.C_71;
        }

        public RoleEditModel(bool isQuick) : base(RecordTypeEnum.Role, true)
        {
        }

        public void LoadRecordTypes(int id)
        {
            RecordTypes = UIHelper.GetTranTypes(AppSession);
            // For id 0 the custom field schema is not loaded, so TypeCustomFieldDefinitions keeps
            // whatever the constructor gave it.
            if (id > 0) // need to specify record type in order to  load excluded properties
            {
                // Distinct keeps each table once even when several record types share one table.
                string[] tables = RecordTypes.Select(i => i.NCTable).Distinct().ToArray();
                CustomFieldDataService cfService = new CustomFieldDataService(AppSession);
                TypeCustomFieldDefinitions = cfService.LoadCustomFieldSchema(false, tables);
            }

            // Role group Ids are fixed, and Id 4 is added only when production is enabled. Without
            // it the list runs 1, 2, 3, 5, so Ids are not contiguous.
            RoleGroups = new List<EntityRef>();
            RoleGroups.Add(new EntityRef { Id = 1, Name = "General", Description = Resources.MiscLabels.General });
            RoleGroups.Add(new EntityRef { Id = 2, Name = "Sales", Description = Resources.MiscLabels.Sales });
            RoleGroups.Add(new EntityRef { Id = 3, Name = "Purchasing", Description = Resources.MiscLabels.Purchasing });
            if (SessionHelper.IsProductionEnabled())
            {
                RoleGroups.Add(new EntityRef { Id = 4, Name = "Production", Description = Resources.MiscLabels.Production });
            }
            RoleGroups.Add(new EntityRef { Id = 5, Name = "Warehouse", Description = Resources.MiscLabels.Warehouse });
        }

        public List<DisplayContainer> DisplayContainers { get; set; }
        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            PropertiesContainer propContainer = new PropertiesContainer();
            propContainer.DisplayOrder = 1;

            propContainer.DisplayUnits = new List<DisplayUnit>();

            // Column 1 holds the text fields stacked in rows 1–2. Column 2 holds the three flags
            // in rows 1–3.
            propContainer.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "Name", Orientation = OrientationEnum.Horizontal });
            propContainer.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "Description", Orientation = OrientationEnum.Horizontal });
            propContainer.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 1, PropertyName = "IsActive", Orientation = OrientationEnum.Vertical});
            propContainer.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 2, PropertyName = "CanManageProfileLists", Orientation = OrientationEnum.Vertical });
            propContainer.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 3, PropertyName = "CanEditActivityHistory", Orientation = OrientationEnum.Vertical });


            DisplayContainers.Add(propContainer);
        }

        public override void LoadLookupLists()
        {
        }

        /// <summary>
        /// LoadData runs before LoadRecordTypes, so Data is filled first. Clone relies on Data
        /// being set once this returns.
        /// </summary>
        public void LoadAll(int id)
        {
            MenuId = (int)AppMenuEnum.Role;
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.LayoutSetup);
            LoadDisplayContainers();
            LoadData(id);
            LoadRecordTypes(id);
        }

        public void Clone(int id)
        {
            LoadAll(id);
            // An Id of 0 makes the copy a new record rather than an edit of the source role.
            Data.Id = 0;
            Data.IsCustom = true;
            // The description is built before Name changes, so it quotes the source role's name,
            // not the suffixed one.
            Data.Description = string.Format(Resources.UIMsgs.CloneDescription, RecordTypeEnum.Role.ToString(), Data.Name);
            Data.Name = Data.Name + Resources.UIMsgs.Clone;
        }

        public void LoadPropertyExceptionLookupList(RecordTypeEnum rType)
        {
            try
            {
                IGenericEditor model = GenericModelHelper.GetEditorModel(rType);
                if (model != null)
                {
                    // This replaces any PropertyUnits loaded earlier by LoadAll, with the Details
                    // layout units for rType.
                    model.PropertyUnits = SessionHelper.GetPropertyUnits(rType, LayoutTypeEnum.Details, null, false, false);
                    // After this filter only optional, non-text, non-value properties that are not
                    // excluded from roles remain.
                    model.PropertyUnits.RemoveAll(i => i.IsTextProperty || i.IsValueProperty || i.IsRequired || i.IsExcludedFromRole);
                    this.PropertyUnits = model.PropertyUnits;

                    // workaround because Price level is a value property and removed as "unnecessary"
                    if (rType == RecordTypeEnum.Product && (this.PropertyUnits.Where(p => p.Key == "PriceLevelRef").Count() == 0))
                    {
                        this.PropertyUnits.Add(new PropertyUnit { IsRequired = false, Key = "PriceLevelRef", DisplayName = PropertyNames.PriceLevelRef });
                    }

                    // Type is set last. If anything above throws, the empty catch leaves Type
                    // unchanged, and PropertyUnits may already hold the new list.
                    this.Type = rType;
                }
            }
            catch { }
        }

        /// <summary>
        /// Always reads 0, and assigned values are discarded.
        /// </summary>
        public int ParentId
        {
            get { return 0; }
            set { }
        }

        public string GetDisplayPropertyName(string propertyKey, List<CustomFieldDefinition> customFields)
        {
            string label = "";
            if (DataServiceHelper.IsNestedProperty(propertyKey))
            {
                // Only the first two dot segments are used. For "CustomerRef.Name", the root is
                // "CustomerRef" and the child is "Name".
                string propertyRootName = propertyKey.Split('.')[0];
                string childProperty = propertyKey.Split('.')[1];
                if (DataServiceHelper.IsCustomFieldProperty(propertyKey))
                {
                    dynamic entityData = DataServiceHelper.GetService(Type, AppSession);
                    // This needs Type set by LoadPropertyExceptionLookupList. When no field on
                    // that table matches the child name, the label stays "".
                    CustomFieldDefinition cf = customFields.Where(i => (bool)(i.TableName == entityData.TableName)).ToList().FirstOrDefault(i => i.Name == childProperty);
                    if (cf != null)
                    {
                        label = cf.Caption;
                    }
                }
                else
                {
                    string label1 = ReflectionHelper.GetResourceString(propertyRootName, typeof(PropertyNames));
                    // The space is appended even when the child label is empty. A root label
                    // "Customer" with no child label yields "Customer ".
                    label += label1 + " ";
                    string label2 = ReflectionHelper.GetResourceString(childProperty, typeof(PropertyNames));
                    if (!string.IsNullOrEmpty(label2))
                    {
                        label += label2;
                    }
                }
            }
            else
            {
                label = ReflectionHelper.GetResourceString(propertyKey, typeof(PropertyNames));
            }
            return label;
        }

        public List<CustomFieldDefinition> TypeCustomFieldDefinitions { get; set; }
    }
}
