/*
 * Builds the list of PropertyUnit layout descriptors for a record type by creating an instance of
 * its model class and reading the attributes on each public property to decide inclusion, display
 * name, data type, read-only state and load, save and import exclusions. Simple properties become
 * one unit each. Reference-like properties become one unit per reference field in list layouts, or
 * a single select unit otherwise. Other complex properties are flattened into dotted child keys,
 * and the CustomFields property expands into one unit per captioned custom field definition. After
 * building, custom captions and stored appended properties are attached to units by matching Key.
 * The appended-property methods edit a unit's AppendedProps in memory, and SaveAppendedProps or
 * RevertToDefaultAppendedProps then write those edits through AppendedPropService, so edits must
 * come before the save.
 */
using NLog.LayoutRenderers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    /// <summary>
    /// Attempt to remove knowledge of Manage view, templatestyle. This class will build PropertyUnit for any object
    /// It is for that object's definition.
    /// </summary>
    public class LayoutHelper
    {
        /// <summary>
        /// Session handed to every service the instance methods create (tran type, data service,
        /// custom captions, appended props); LoadPropertiesForComplexObjects takes its own session
        /// argument instead.
        /// </summary>
        private SessionInfo _session;
        /// <summary>
        /// The session is stored as given and is only read later, when a build or save method
        /// creates its services.
        /// </summary>
        public LayoutHelper(SessionInfo session)
        {
            _session = session;
        }

        #region Public Methods
        /// <summary>
        /// builds a collection of PropertyUnits for the corresponding model/record
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<PropertyUnit> BuildPropertyUnits(RecordTypeEnum type, List<CustomFieldDefinition> CustomFieldDefinitions, LayoutTypeEnum layoutType)
        {
            // The record type's integer value is used as the id of the tran type to load; the
            // loaded TranType is only consulted for its IsTxn flag when deciding whether an FOB
            // property becomes a select.
            TranType tranType = new refTranTypeService(_session).Load((int) type);
            // The data service is held as dynamic because CalcHiddenFilter only reads its
            // DefaultFilters member; it decides which units are flagged as hidden filters.
            dynamic service = DataServiceHelper.GetService(type, _session);
            // When true, every unit built from a model property (simple, reference or flattened
            // child) is marked excluded from both load and save, whatever attributes it carries;
            // custom field units do not get these flags.
            var isSPEntity = DataServiceHelper.IsSPEntity(type);
            List<PropertyUnit> propUnits = new List<PropertyUnit>();
            // The model type needs a public parameterless constructor. An exception thrown here is
            // not caught and ends the whole build, unlike sub-models further down, whose failures
            // only skip one property.
            object schemaModel = Activator.CreateInstance(DataServiceHelper.GetType(type));

            // These three names stay empty when the model class has no NCDisplayHint, so no
            // property name can match them and no unit is flagged as text, value or child-of
            // property.
            string valueProperty = "";
            string textProperty = "";

            string childOfProperty = string.Empty;
            // Inherited attributes count too; only the first NCDisplayHint found is used.
            var att = schemaModel.GetType().GetCustomAttributes(typeof(NCDisplayHint), true);
            if (att.Any())
            {
                var hint = (NCDisplayHint)att.FirstOrDefault();
                valueProperty = hint.ValueProperty;
                textProperty = hint.TextProperty;
                childOfProperty = hint.ChildOfProperty;
            }

            // SessionInfo-typed properties and the CustomFieldTable property never produce units,
            // for any record type or layout.
            var PropertyInfos = schemaModel.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.PropertyType != typeof(SessionInfo) && p.Name != "CustomFieldTable");
            // For this model the CustomFields property is dropped as well, so no custom field
            // units are produced even when definitions are passed in.
            if (schemaModel is KitShipDocLineItemSelection)
            {
                PropertyInfos = PropertyInfos.Where(p => p.Name != "CustomFields");
            }

            // Each property ends in exactly one of five outcomes: skipped, simple unit,
            // reference-like units, custom field units, or a flattened complex object.
            foreach (var item in PropertyInfos)
            {
                //retrieve the NCExcludeFromLayout attribute if exists
                var candidate = ReflectionHelper.HasCustomAttribute(item, typeof(NCExcludeFromLayout));
                //there is a candidate and layout is importer check for the NCImportIncludeOveride attribute
                bool hasImportIncludeOverRideCandidate = false;
                // The import override is only looked for in Import layouts, so in any other layout
                // NCExcludeFromLayout alone removes the property.
                if (layoutType == LayoutTypeEnum.Import)
                {
                    hasImportIncludeOverRideCandidate = ReflectionHelper.HasCustomAttribute(item, typeof(NCImportIncludeOverride));
                }
                // Example: a property with both NCExcludeFromLayout and NCImportIncludeOverride
                // appears in the Import layout but in no other layout; a property with neither
                // attribute appears in every layout.
                if (!candidate || hasImportIncludeOverRideCandidate)	
                {
                    //If the candidate is found, exclude it from the layout.

                    //check for an override of childs name
                    var cname = item.Name;
                    // The display name is only replaced when a DisplayAttribute names a
                    // ResourceType. The lookup key is the property name, not the attribute's Name,
                    // so a DisplayAttribute with just a Name leaves the raw property name.
                    var cAtt = item.GetCustomAttributes(typeof(DisplayAttribute), true);
                    if (cAtt.Count() != 0)
                    {
                        var disp = (DisplayAttribute)cAtt.FirstOrDefault();
                        if (disp.ResourceType != null)
                        {
                            cname = ResourceHelper.GetResourceString(item.Name, disp.ResourceType);
                            // A resource type without an entry for this property name falls back
                            // to the property name, so DisplayName is never left null on this
                            // path.
                            if (cname == null)
                            {
                                //fallback in case there is no resource defintion
                                cname = item.Name;
                            }
                        }
                    }




                    // IsObject splits simple values from complex ones; everything from here down
                    // to the else builds exactly one unit keyed by the bare property name.
                    if (!ReflectionHelper.IsObject(item.PropertyType))
                    {
                        /*
                            Simple property, build it out. And continue to next.
                            two indicators to visit here, exclude from load, exclude from save
                         */

                        var prop = new PropertyUnit
                        {
                            IsTextProperty = (item.Name == textProperty),
                            IsValueProperty = (item.Name == valueProperty),
                            ParentProperty = item.Name,
                            ParentDataType = ReflectionHelper.GetUnderlyingType(item.PropertyType).Name,
                            Key = item.Name,
                            DisplayName = cname,
                            UIHint = DataServiceHelper.GetUiHint(schemaModel, item.Name),
                            IsEnum = item.PropertyType.IsEnum,
                            IsExcludedFromRole = item.GetCustomAttributes(typeof(NCExcludeFromRole), true).Count() != 0,
                            IsReadOnly = item.GetCustomAttributes(typeof(NCReadOnly), true).Count() != 0,                   // we made a choice here to pickup the parent read only attribute
                            InLineEditDirective = GetInlineEditDirective(item)      //Inline edit directive 
                        };

                        // A property is a hidden filter when the record's data service lists a
                        // default filter with the same property name.
                        prop.IsHiddenFilter = CalcHiddenFilter((object)service, item.Name);
                        prop.DataModelType = type;

                        // Import exclusion honors the attribute's per-record-type exceptions; see
                        // GetExcludeFromImport.
                        prop.IsExcludedFromImport = GetExcludeFromImport(item,type);


                        if (isSPEntity)
                        {
                            prop.IsExcludedFromLoad = true;
                            prop.IsExcludeFromSave = true;
                        }
                        else
                        {
                            // Outside SP entities, load and save exclusion come straight from the
                            // property's own attributes, independently of each other.
                            prop.IsExcludedFromLoad = item.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() != 0;
                            prop.IsExcludeFromSave = item.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() != 0;
                        }
                        // Only the data annotation RequiredAttribute marks a simple unit as
                        // required.
                        prop.IsRequired = item.GetCustomAttributes(typeof(RequiredAttribute), true).Count() != 0;

                        if (prop.Key == "Parent")
                        {
                            // A property keyed Parent looks up records of the same type it belongs
                            // to.
                            prop.AutoCompleteLookupType = type;     // self lookup
                        }


                        // The child data type takes precedence when it is set; on this path the
                        // parent's underlying type name is what normally feeds the type mapping
                        // together with the UI hint.
                        prop.DateType = DataServiceHelper.GetDataTypeByString(string.IsNullOrEmpty(prop.ChildDataType) ? prop.ParentDataType : prop.ChildDataType, prop.UIHint);

                        // This overrides the type from the line above: enum properties, and FOB on
                        // transaction tran types, become selects.
                        if ((prop.Key == "FOB" && tranType.IsTxn) || prop.IsEnum)
                        {
                            prop.DateType = DataTypeEnum.ncSelect;
                        }

                        // Runs after the select override, so a recognized UI hint still wins.
                        // Example: an enum property with UIHint Percent ends as ncPercent, not
                        // ncSelect.
                        AssignNCDataType(prop);
                        // Called only after the data type is final, because ncMemo units get the
                        // fixed memo length rather than the attribute length.
                        GetStringLen(prop, item);
                        propUnits.Add(prop);
                    }
                    else
                    {
                        /*
                            Else it is an object;
                            1. Is it a complex property that is not relevant for us to dispose, skip
                            2. Is it a complex property that tells us information we need, like ShipTo property
                            3. Else it is complex that requires us to visit it and build it, like the EntityRef
                         */
                        item.PropertyType.Equals(typeof(SessionInfo));
                        // The sub-model is created only to inspect its type and properties and to
                        // feed UI hint lookups; its values are not read.
                        object subModel = null;
                        try
                        {
                            subModel = Activator.CreateInstance(item.PropertyType);
                        }
                        catch (Exception ex)
                        {
                            Loggers.ApplicationLogger.Error(ex, ex.Message);
                            // A property type that cannot be instantiated is logged and skipped
                            // entirely; the loop moves on to the next property and no unit is
                            // added for it.
                            continue;
                        }
                        if(subModel != null)
                        {                            
                            // Both reference types share the same handling: expanded into fields
                            // in list layouts, a single select unit in every other layout.
                            if (subModel is EntityRef || subModel is LineItemSaleTaxCodeRef)
                            {
                                //this is an entityref
                                if (IsListType(layoutType))
                                {

                                    // The joined record type's enum name becomes the drop-down
                                    // source of every unit expanded from this reference; it stays
                                    // empty without an NCJoinField.
                                    string joinedTableName = string.Empty;
                                    if (item.GetCustomAttributes(typeof(NCJoinField), true).Count() != 0)
                                    {
                                        joinedTableName = ((NCJoinField)item.GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault()).RecordType.ToString();
                                    }

                                    // Normally only the Id and Name sub-properties come through;
                                    // see FilterDescriptionProperty for the one case that keeps
                                    // them all.
                                    foreach (var subitem in GetEntityRefProperties(type, subModel, layoutType))
                                    {
                                        var prop = new PropertyUnit();
                                        // Directive, load and save flags are taken from the parent
                                        // reference property, so all units expanded from one
                                        // reference share them.
                                        prop.InLineEditDirective = GetInlineEditDirective(item);        //Inline edit directive

                                        prop.DataModelType = type;
                                        prop.ParentProperty = item.Name;
                                        prop.ParentDataType = item.PropertyType.Name;
                                        if (isSPEntity)
                                        {
                                            prop.IsExcludedFromLoad = true;
                                            prop.IsExcludeFromSave = true;
                                        }
                                        else
                                        {
                                            prop.IsExcludedFromLoad = item.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() != 0;
                                            prop.IsExcludeFromSave = item.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() != 0;
                                        }
                                        prop.ChildProperty = subitem.Name;
                                        prop.ChildDataType = ReflectionHelper.GetUnderlyingType(subitem.PropertyType).Name;
                                        // Apart from a Description sub-property, each expanded
                                        // unit shows the parent's display name. Example: a
                                        // reference named Vendor gives keys Vendor.Id and
                                        // Vendor.Name, both labeled with Vendor's display name.
                                        prop.DisplayName = subitem.Name.Equals("Description") ? subitem.Name : cname;
                                        prop.IsExcludedFromImport = GetExcludeFromImport(item, type);
                                        // Keys have the form Parent.Child; custom captions and
                                        // appended properties are later matched against these
                                        // dotted keys.
                                        prop.Key = item.Name + "." + subitem.Name;
                                        prop.DropDownSourceName = joinedTableName;
                                        prop.UIHint = DataServiceHelper.GetUiHint(subModel, subitem.Name);
                                        // Required comes from the parent reference, so Id and Name
                                        // are both required when the reference is.
                                        prop.IsRequired = item.GetCustomAttributes(typeof(RequiredAttribute), true).Count() != 0;

                                        // The hidden filter check uses the bare sub-property name,
                                        // not the dotted key.
                                        prop.IsHiddenFilter = CalcHiddenFilter((object)service, subitem.Name);
                                        prop.IsExcludedFromRole = item.GetCustomAttributes(typeof(NCExcludeFromRole), true).Count() != 0;

                                        // Expanded reference units are always selects;
                                        // AssignNCDataType is not applied, so a UI hint cannot
                                        // change this.
                                        prop.DateType = DataTypeEnum.ncSelect;
                                        // String length is read from the sub-property; Id and Name
                                        // lengths depend on their own types and attributes.
                                        GetStringLen(prop, subitem);
                                        propUnits.Add(prop);
                                    }
                                }
                                else
                                {
                                    //this must be either a custom caption, but probably for purchasing cost we need to show read-only
                                    var prop = new PropertyUnit
                                    {
                                        ParentProperty = item.Name,
                                        IsHiddenFilter = CalcHiddenFilter((object)service, item.Name),
                                        ParentDataType = item.PropertyType.Name,
                                        DisplayName = cname,
                                        Key = item.Name,
                                        DataModelType = type,
                                        IsReadOnly = item.GetCustomAttributes(typeof(NCReadOnly), true).Count() != 0,
                                        InLineEditDirective = GetInlineEditDirective(item)        //Inline edit directive
                                    };
                                    //this is for the parent link on the details view
                                    if (item.Name == childOfProperty)
                                    {
                                        // The property named as ChildOf in the model's display
                                        // hint is the link to the parent record on the details
                                        // view, so it is always read-only there whatever its
                                        // attributes say.
                                        prop.IsReadOnly = true;
                                    }

                                    // The non-list reference unit is always a select, again
                                    // without a UI hint override.
                                    prop.DateType = DataTypeEnum.ncSelect;
                                    prop.IsExcludedFromRole = item.GetCustomAttributes(typeof(NCExcludeFromRole), true).Count() != 0;

                                    // For SP entities both flags are forced on, which also stops
                                    // the auto-complete assignment below, since it needs the unit
                                    // to be loadable.
                                    if (isSPEntity)
                                    {
                                        prop.IsExcludedFromLoad = true;
                                        prop.IsExcludeFromSave = true;
                                    }
                                    else
                                    {
                                        prop.IsExcludedFromLoad = item.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() != 0;
                                        prop.IsExcludeFromSave = item.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() != 0;
                                    }
                                    // Import exclusion uses the reference property's own attribute
                                    // and exceptions.
                                    prop.IsExcludedFromImport = GetExcludeFromImport(item, type);

                                    // Required comes from the reference property's
                                    // RequiredAttribute, as for simple units.
                                    prop.IsRequired = item.GetCustomAttributes(typeof(RequiredAttribute), true).Count() != 0;


                                    // At most one NCJoinField is used, the first found; null when
                                    // the property has none.
                                    var joinfield = (NCJoinField)item.GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault();
                                    // Auto-complete is only set for units that are loaded and
                                    // joined to one of the listed tables.
                                    if (!prop.IsExcludedFromLoad)
                                    {
                                        if (joinfield != null)
                                        {
                                            if (joinfield.TableName == "ItemInventory" || joinfield.TableName == "Customer" || joinfield.TableName == "Vendor"
                                                || joinfield.TableName == "tblBin" || joinfield.TableName == "tblAddresses" || joinfield.TableName.Equals("tblItem_LotSer"))
                                            {
                                                // A join RecordType equal to zero falls back to the
                                                // record type being built. Example: TableName Vendor
                                                // with RecordType 0 on a model of type T gives T as
                                                // the lookup type.
                                                prop.AutoCompleteLookupType = joinfield.RecordType == 0 ? type : joinfield.RecordType;
                                            }
                                        }
                                    }

                                    // Exactly one unit, keyed by the bare property name, is added
                                    // per non-list reference property.
                                    propUnits.Add(prop);
                                }
                            }
                            else
                            {
                                //complex object that we can visit to build it out
                                if (item.Name == "CustomFields")
                                {
                                    //custom fields are handled differently
                                    foreach (var extra in CustomFieldDefinitions.Where(c=> c.Caption.Length>0))
                                    {//each MemberDefinition conatins all meta properties for the corresponding userdefined field
                                        // Only definitions with a non-empty caption become units.
                                        // Keys use the prefix CustomField. (singular), not the
                                        // property name. The data type comes from the definition,
                                        // not from the model.
                                        var prop = new PropertyUnit
                                        {
                                            DataModelType = type,
                                            ParentProperty = item.Name,
                                            ParentDataType = item.PropertyType.Name,
                                            ChildProperty = extra.Name,
                                            ChildDataType = ReflectionHelper.GetTypeFromEnum(extra.DataType).Name,
                                            DisplayName = extra.Caption,
                                            Key = "CustomField." + extra.Name,
                                            DateType = extra.DataType,
                                            IsExcludedFromRole = item.GetCustomAttributes(typeof(NCExcludeFromRole), true).Count() != 0,
                                            IsRequired = extra.IsRequired
                                        };

                                        // Custom select fields use their own name as drop-down
                                        // source name.
                                        if (extra.DataType == DataTypeEnum.ncSelect)
                                        {
                                            prop.DropDownSourceName = extra.Name;
                                        }

                                        propUnits.Add(prop);

                                        // Field size is applied as string length only for select,
                                        // memo and string custom fields; other custom types keep
                                        // the default length.
                                        if (prop.DateType == DataTypeEnum.ncSelect || prop.DateType == DataTypeEnum.ncMemo || prop.DateType == DataTypeEnum.ncString)
                                        {
                                            prop.StringLen = extra.FieldSize;
                                        }
                                    }
                                }
                                else
                                {
                                    // Carries the parent's read-only state into every flattened
                                    // child below.
                                    bool setParentReadOnly = false;
                                    // Only the Details layout gets a container unit for the
                                    // complex property itself, keyed by the bare property name;
                                    // other layouts add only the child units.
                                    if (layoutType == LayoutTypeEnum.Details)
                                    {
                                        var prop = new PropertyUnit
                                        {
                                            DataModelType = type,
                                            ParentProperty = item.Name,
                                            IsHiddenFilter = CalcHiddenFilter((object)service, item.Name),
                                            ParentDataType = item.PropertyType.Name,
                                            DisplayName = cname,
                                            Key = item.Name,
                                            IsRequired = item.GetCustomAttributes(typeof(RequiredAttribute), true).Count() != 0,
                                            InLineEditDirective = GetInlineEditDirective(item),       //Inline edit directive
                                            IsParentContainer = true,
                                            IsReadOnly = item.GetCustomAttributes(typeof(NCReadOnly), true).Count() != 0
                                        };

                                        propUnits.Add(prop);
                                        // In Details the container's read-only flag decides
                                        // whether every child is read-only.
                                        setParentReadOnly = prop.IsReadOnly;
                                    }
                                    else
                                    {
                                        // Outside Details the same rule is read straight from the
                                        // parent attribute, so children end up read-only under the
                                        // same condition.
                                        setParentReadOnly = item.GetCustomAttributes(typeof(NCReadOnly), true).Count() != 0;
                                    }

                                    // RecordInfoDetail children get no parent prefix in their
                                    // display names, so they show bare sub-property names.
                                    if (item.PropertyType.Equals(typeof(RecordInfoDetail)))
                                    {
                                        cname = string.Empty;
                                    }


                                    //this must be a complex type, which we need to build out with a ParentChildKey
                                    foreach (var subitem in subModel.GetType().GetProperties(ReflectionHelper.GetFlags(true)).Where(p => p.GetCustomAttributes(typeof(NCExcludeFromLayout), true).Count() == 0 && p.GetCustomAttributes(typeof(NCExcludeFromParentRendering), true).Count() == 0))
                                    {
                                        /*
                                        Each subitem needs to be treated as simple type, perhaps we can write method to handle both external and child
                                        simple types. For NCReadOnly, the setParentReadOnly indicator is used to tell if the interior simple properties
                                        need to be readonly if the top level object is flagged as readonly.
                                         */

                                        var forAdd = true;
                                        // Child keys are dotted, as for reference units, and are
                                        // the keys appended properties and captions match against.
                                        var keyname = item.Name + "." + subitem.Name;
                                        // Example: parent display name Ship To with sub-property
                                        // City gives Ship To City; an empty parent name gives just
                                        // City.
                                        var cname2 = ((cname.Length != 0) ? cname + " " : string.Empty) + subitem.Name;

                                        var prows = subitem.GetCustomAttributes(typeof(DisplayAttribute), true);
                                        Object propadata;
                                        if (prows.Count() != 0)
                                        {
                                            var disp = (DisplayAttribute)prows.FirstOrDefault();
                                            if (disp.ResourceType != null)
                                            {
                                                // With a resource type the resource text replaces
                                                // the sub-property name after the same parent
                                                // prefix.
                                                cname2 = ((cname.Length != 0) ? cname + " " : string.Empty) + ResourceHelper.GetResourceString(subitem.Name, disp.ResourceType);
                                            }
                                        }
                                        //this is for listing order
                                        int displayOrder = 0;
                                        // Units without NCDisplayOrder keep order 0; otherwise the
                                        // first attribute's Order is used.
                                        propadata = subitem.GetCustomAttributes(typeof(NCDisplayOrder), true);
                                        if (propadata != null)
                                        {
                                            var customData = (propadata as IEnumerable<dynamic>).FirstOrDefault() as NCDisplayOrder;
                                            if (customData != null)
                                            {
                                                displayOrder = customData.Order;
                                            }
                                        }

                                        var prop = new PropertyUnit
                                        {
                                            ParentProperty = item.Name,
                                            ParentDataType = item.PropertyType.Name,
                                            ChildProperty = subitem.Name,
                                            ChildDataType = ReflectionHelper.GetUnderlyingType(subitem.PropertyType).Name,
                                            UIHint = DataServiceHelper.GetUiHint(subModel, subitem.Name)

                                        };
                                        // The child's type name and UI hint pick the initial data
                                        // type; AssignNCDataType below can still replace it.
                                        prop.DateType = DataServiceHelper.GetDataTypeByString(prop.ChildDataType, prop.UIHint);


                                        // A read-only parent makes every child read-only;
                                        // otherwise each child uses its own NCReadOnly attribute.
                                        prop.IsReadOnly = setParentReadOnly ? setParentReadOnly : subitem.GetCustomAttributes(typeof(NCReadOnly), true).Count() != 0;
                                        // The inline edit directive comes from the parent
                                        // property, not the child.
                                        prop.InLineEditDirective = GetInlineEditDirective(item);      //Inline edit directive


                                        AssignNCDataType(prop);
                                        prop.DisplayName = cname2;
                                        prop.Key = keyname;
                                        prop.IsEnum = subitem.PropertyType.IsEnum;
                                        prop.DisplayOrder = displayOrder;
                                        prop.IsHiddenFilter = CalcHiddenFilter((object)service, subitem.Name);

                                        prop.IsExcludedFromRole = subitem.GetCustomAttributes(typeof(NCExcludeFromRole), true).Count() != 0;
                                        // The container flag is set on a child only when the
                                        // sub-property is named UpdateCustomerRecord.
                                        prop.IsParentContainer = subitem.Name == "UpdateCustomerRecord";

                                        if (isSPEntity)
                                        {
                                            prop.IsExcludedFromLoad = true;
                                            prop.IsExcludeFromSave = true;
                                        }
                                        else
                                        {
                                            // Load exclusion is set if either the child or the
                                            // parent carries NCExcludeFromLoad. Save exclusion
                                            // needs both. Example: a parent with NCExcludeFromSave
                                            // whose child lacks it leaves the child saved.
                                            prop.IsExcludedFromLoad = subitem.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() != 0 || item.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() != 0;
                                            prop.IsExcludeFromSave = subitem.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() != 0 && item.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() != 0;
                                        }

                                        // A parent excluded from import excludes every child;
                                        // otherwise each child's own attribute and exceptions
                                        // decide.
                                        if (!GetExcludeFromImport(item, type))
                                        {
                                            prop.IsExcludedFromImport = GetExcludeFromImport(subitem, type);
                                        }
                                        else
                                        {
                                            prop.IsExcludedFromImport = true;
                                        }
                                        // Flattened children are never marked required, whatever
                                        // their attributes.
                                        prop.IsRequired = false;

                                        forAdd = true;

                                        if (item.PropertyType.Equals(typeof(RecordInfoDetail)))
                                        {

                                            // For RecordInfoDetail, the parent property's
                                            // NCRecordInfoColumns attribute decides which columns
                                            // are added.
                                            object[] data = item.GetCustomAttributes(typeof(NCRecordInfoColumns), true);
                                            if (data.Count() != 0)
                                            {
                                               var ncColumn = (NCRecordInfoColumns)data.FirstOrDefault();
                                               // The attribute is read through a property with the
                                               // same name as the sub-property; Convert.ToString
                                               // turns a null value into an empty string, so a null
                                               // or empty value leaves that column out.
                                               if(Convert.ToString(ncColumn.GetType().GetProperty(subitem.Name).GetValue(ncColumn,null)).Length == 0)
                                                {
                                                    forAdd = false;
                                                }
                                                
                                            }

                                        }

                                        // The length is computed even for children left out, which
                                        // has no effect on the result.
                                        GetStringLen(prop, subitem);
                                        if (forAdd)
                                        {
                                            propUnits.Add(prop);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // For these four record types, list layouts load none of the properties: every unit
            // built is marked excluded from load after the fact, overriding all attributes.
            if (type == RecordTypeEnum.SalesOrderLineItemShipDate 
                || type == RecordTypeEnum.SalesOrderLineItemShipTo
                || type == RecordTypeEnum.CustomerLedgerOrderLink
                || type == RecordTypeEnum.CustomerLedgerApplied)                        //we need to change these directly, no ux exception here
            {
                if (IsListType(layoutType))
                {
                    propUnits = propUnits.Select(c => { c.IsExcludedFromLoad = true; return c; }).ToList();
                }
            }

            //handling custom captions from system, specifically SalesOrder.ReceiverDate
            CustomCaptionService ccs = new CustomCaptionService(_session);
            // Captions are matched to units by exact Key, dotted keys included; the first unit
            // with that key gets the caption and captions with no matching key are ignored.
            var customcaptions = ccs.GetCustomCaptions(type);
            if (customcaptions.Count > 0)
            {
                foreach (var cc in customcaptions)
                {
                    var prop = propUnits.Where(p => p.Key == cc.PropertyKey).FirstOrDefault();
                    if (prop != null)
                    {
                        prop.CustomCaption = cc.Caption;
                    }
                }
            }



            //let us get the properties appended on any field/column
            bool isSetAppendedProps = false;    //will be set to true since only for Itrx and list layout
            // These line item record types load appended properties in any layout, not only list
            // and details layouts.
            if (type == RecordTypeEnum.AdjustmentLineItem
             || type == RecordTypeEnum.ReceiverLineItem
             || type == RecordTypeEnum.WorkOrderComponent
             || type == RecordTypeEnum.PurchaseOrderLineItem
             || type == RecordTypeEnum.SalesOrderLineItem
             || type == RecordTypeEnum.ShipDocLineItem
             || type == RecordTypeEnum.TransferLineItem)
            {
                isSetAppendedProps = true;
            }

            // Appended properties are loaded for list layouts, the Details layout, or the line
            // item types flagged above.
            if (IsListType(layoutType) || (layoutType == LayoutTypeEnum.Details) || isSetAppendedProps)
            {
                AppendedPropService aps = new AppendedPropService(_session);
                var filter = new List<FilterField>();
                // Stored appended properties are filtered by the record type's integer value.
                filter.Add(new FilterField() { IsHidden = true, PropertyName = "RecordType", FilterValueArray = string.Format("{0}", (int)type), FieldType = DataTypeEnum.ncInt });
                foreach (var a in aps.List(filter))
                {
                    // Each stored row attaches to the first unit whose Key equals its
                    // ParentProperty; rows without a matching unit are left out of the result but
                    // remain stored.
                    var row = propUnits.Where(p => p.Key == a.ParentProperty).FirstOrDefault();
                    if (row != null)
                    {
                        row.AppendedProps.Add(a);
                    }
                }
            }





            // Units come back in build order: property order from reflection, with children
            // following their parent or container unit.
            return propUnits;
        }



        /// <summary>
        /// this method will append a new property to the collection provided and mark property based to attach the appended paramater that is a field/propertyname of the model
        /// </summary>
        /// <param name="propertyname"></param>
        /// <param name="parentPropName"></param>
        /// <param name="punits"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<PropertyUnit> AppendProps(string propertyname, string parentPropName, List<PropertyUnit> punits, RecordTypeEnum type)
        {
            // The unit is located by Key; the code expects one whose Key equals parentPropName and
            // uses the first match.
            var model = punits.Where(p => p.Key == parentPropName).Select(pu => pu).FirstOrDefault();

            var aps = new AppendedPropService(_session);

            int displayOrder = 0;

            // The new entry goes after the current last one. Example: an empty list gives order 1;
            // a list whose last entry has order 3 gives 4. The last entry in list order is used,
            // not the highest order.
            if (model.AppendedProps.Count == 0)
            {
                displayOrder = 1;
            }
            else
            {
                displayOrder = model.AppendedProps.LastOrDefault().DisplayOrder + 1;
            }

            // New entries start vertical and without a label; ShowLabel and Orientation can be
            // changed afterwards through UpdateAppendProps.
            var item = new AppendedProp()
            {
                AppendedProperty = propertyname,
                DisplayOrder = (short)displayOrder,
                Orientation = OrientationEnum.Vertical,
                ParentProperty = parentPropName,
                RecordType = type,
                ShowLabel = false

            };

            // Only the in-memory list changes; SaveAppendedProps writes it to storage.
            model.AppendedProps.Add(item);

            return punits;
        }

        /// <summary>
        /// this will update an appended property display from hidden to shown or orientation to either vertical or horizontal
        /// </summary>
        /// <param name="propertyname"></param>
        /// <param name="parentPropName"></param>
        /// <param name="punits"></param>
        /// <param name="propToUpdate"></param>
        /// <param name="isForShowLabel"></param>
        /// <returns></returns>
        public List<PropertyUnit> UpdateAppendProps(string propertyname, string parentPropName, List<PropertyUnit> punits, dynamic propToUpdate, bool isForShowLabel)
        {
            // Finds the parent unit by Key, as in AppendProps.
            var model = punits.Where(p => p.Key == parentPropName).Select(pu => pu).FirstOrDefault();

            var aps = new AppendedPropService(_session);

            // A unit with no appended properties is returned untouched, whatever the other
            // arguments are.
            if (model.AppendedProps.Count == 0)
            {
                return punits;
            }

            // The first entry with the given appended property name is the one updated.
            var prop = model.AppendedProps.Find(p => p.AppendedProperty == propertyname);

            if (isForShowLabel)
            {
                // propToUpdate is dynamic: here it is assigned directly to the ShowLabel flag,
                // while in the else branch it is converted to an integer and mapped to an
                // orientation.
                prop.ShowLabel = propToUpdate;
            }
            else
            {
                prop.Orientation = DataServiceHelper.GetOrientationEnum(Convert.ToInt32(propToUpdate));
            }


            return punits;
        }

        /// <summary>
        /// this will remove a certain property from the model.AppendedProps collection
        /// </summary>
        /// <param name="propertyname"></param>
        /// <param name="parentPropName"></param>
        /// <param name="punits"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<PropertyUnit> RemoveAppendProps(string propertyname, string parentPropName, List<PropertyUnit> punits, RecordTypeEnum type)
        {
            // Finds the parent unit by Key, as in AppendProps.
            var model = punits.Where(p => p.Key == parentPropName).Select(pu => pu).FirstOrDefault();

            var aps = new AppendedPropService(_session);

            // The list keeps entries whose AppendedProperty differs from the given name and whose
            // ParentProperty equals parentPropName, so entries under another parent name are
            // dropped as well.
            model.AppendedProps = model.AppendedProps.Where(p => p.AppendedProperty != propertyname && p.ParentProperty == parentPropName).Select(ap => ap).ToList();

            return punits;
        }

        /// <summary>
        /// pass in collection of AppendedProperty string value to rearrange in order of list
        /// </summary>
        /// <param name="newOrder"></param>
        /// <param name="parentPropName"></param>
        /// <param name="punits"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<PropertyUnit> ReorderAppendProps(List<string> newOrder, string parentPropName, List<PropertyUnit> punits, RecordTypeEnum type)
        {
            // Finds the parent unit by Key, as in AppendProps.
            var model = punits.Where(p => p.Key == parentPropName).Select(pu => pu).FirstOrDefault();

            var aps = new AppendedPropService(_session);
            List<AppendedProp> arranged = new List<AppendedProp>();

            // Orders restart at 1 and follow newOrder. Example: newOrder B, A gives B order 1 and
            // A order 2.
            short displayOrder = 1;

            // Entries not named in newOrder are left out of the rearranged list.
            foreach (var item in newOrder)
            {
                var tmp = model.AppendedProps.Where(p => p.AppendedProperty == item).Select(ap => ap).FirstOrDefault();
                tmp.DisplayOrder = displayOrder++;
                arranged.Add(tmp);
            }

            // Replaces the unit's list; nothing is stored until SaveAppendedProps runs.
            model.AppendedProps = arranged;

            return punits;
        }


        public void SaveAppendedProps(List<PropertyUnit> punits, RecordTypeEnum type)
        {
            // Only memo units take part; appended properties on units of any other data type are
            // neither kept nor saved here.
            var models = punits.Where(pu => pu.DateType == DataTypeEnum.ncMemo).Select(p => p).ToList();

            var aps = new AppendedPropService(_session);

            var doFilters = new List<FilterField>();

            // All stored rows for this record type are loaded so they can be compared with the
            // in-memory lists before saving.
            doFilters.Add(new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)type).ToString() });

            foreach (var item in aps.List(doFilters))
            {

                var parentItem = models.Where(p => p.Key == item.ParentProperty).Select(pa => pa).FirstOrDefault();

                if (parentItem == null)
                {
                    // A stored row whose parent key is not a memo unit in the list is deleted.
                    aps.Delete(item.Id);
                    continue;
                }

                // A stored row survives only when its parent unit still holds an entry with the
                // same appended property name and Id; removed or renamed entries are deleted here.
                if (!parentItem.AppendedProps.Exists(p => p.AppendedProperty == item.AppendedProperty && p.Id == item.Id))
                {
                    aps.Delete(item.Id);
                }

            }

            // Deletes run first, then every remaining in-memory entry is saved.
            foreach (var model in models)
            {
                foreach (var item in model.AppendedProps)
                {
                    // The Id returned by the save is written back onto the entry, so a later save
                    // compares it with the stored row.
                    item.Id = aps.Save(item).Id;
                }

            }

        }

        /// <summary>
        /// Will revert to delete items in the AppendedProp collection and its persisted entries, meaning no appended props on list layout
        /// </summary>
        /// <param name="punits"></param>
        /// <param name="type"></param>
        public void RevertToDefaultAppendedProps(List<PropertyUnit> punits, RecordTypeEnum type)
        {

            // Only memo units' appended properties are deleted, by their Id.
            var models = punits.Where(pu => pu.DateType == DataTypeEnum.ncMemo).Select(p => p).ToList();

            var aps = new AppendedPropService(_session);

            // Stored rows are deleted, but the in-memory AppendedProps lists are left as they are.
            foreach (var model in models)
            {
                foreach (var item in model.AppendedProps)
                {
                    aps.Delete(item.Id);
                }
            }
        }




        #endregion


        #region Private Helpers

        /// <summary>
        /// Determines the NCDataType by checking the UIHint against a list of defined UIHint and then assigns the respective NCDataType
        /// </summary>
        /// <param name="container"></param>
        private void AssignNCDataType(PropertyUnit container)
        {
            // Only five UI hints are recognized; any other hint, or none, leaves DateType as
            // already set. Example: NegativeAmount maps to ncAmount.
            if(container.UIHint == "TextArea")
            {
                container.DateType = DataTypeEnum.ncMemo;
                return;
            }

            if(container.UIHint == "Price")
            {
                container.DateType = DataTypeEnum.ncPrice;
                return;
            }

            if (container.UIHint == "Cost")
            {
                container.DateType = DataTypeEnum.ncCost;
                return;
            }

            if(container.UIHint == "Amount" || container.UIHint == "NegativeAmount")
            {
                container.DateType = DataTypeEnum.ncAmount;
                return;
            }

            if(container.UIHint == "Percent")
            {
                container.DateType = DataTypeEnum.ncPercent;
                return;
            }

        }


        /// <summary>
        /// The service is dynamic so any data service with a DefaultFilters list can be passed; a
        /// null service or null DefaultFilters yields false.
        /// </summary>
        private bool CalcHiddenFilter(dynamic service, string propertyName)
        {
            bool isHidden = false;

            if (service != null)
            {
                if (service.DefaultFilters != null)
                {
                    // A match needs the exact property name, so child units are compared by their
                    // bare sub-property name.
                    isHidden = ((List<FilterField>)service.DefaultFilters).Where(p => p.PropertyName == propertyName).Count() != 0;
                }
            }
            return isHidden;
        }


        /// <summary>
        /// Get the collection of PropertyInfos for EntityRef Populated sections
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parentModel"></param>
        /// <param name="layoutType"></param>
        /// <returns></returns>
        private IEnumerable<PropertyInfo> GetEntityRefProperties(RecordTypeEnum type, object parentModel, LayoutTypeEnum layoutType)
        {
            // All properties found with these flags are returned unless the filter below narrows
            // them.
            IEnumerable<PropertyInfo> propInfos = parentModel.GetType().GetProperties(ReflectionHelper.GetFlags(true));
            // True in every case but one, and then only Id and Name remain.
            if (FilterDescriptionProperty(type, layoutType))
            {
                propInfos = propInfos.Where(z => z.Name == "Id" || z.Name == "Name");
            }
            return propInfos;
        }

        private bool FilterDescriptionProperty(RecordTypeEnum type, LayoutTypeEnum layoutType)
        {
            // Only a KitSelection child list keeps every reference sub-property, which is where a
            // Description sub-property can appear with its own label.
            if (layoutType == LayoutTypeEnum.ChildList && type == RecordTypeEnum.KitSelection)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Six layouts count as lists; Details, Import and every other layout do not.
        /// </summary>
        private bool IsListType(LayoutTypeEnum layoutType)
        {
            if (layoutType == LayoutTypeEnum.FullList ||
                    layoutType == LayoutTypeEnum.ChildList ||
                    layoutType == LayoutTypeEnum.DashBoardList ||
                    layoutType == LayoutTypeEnum.DocItems ||
                    layoutType == LayoutTypeEnum.SideList ||
                    layoutType == LayoutTypeEnum.CardList)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Will populate the subtype submodel properties portion to give the login some knowledge of the properties to load from the database
        /// </summary>
        /// <param name="type"></param>
        /// <param name="layout"></param>
        /// <param name="list"></param>
        /// <param name="customFieldSchema"></param>
        /// <param name="isForPageLayout"></param>
        public void LoadCustomLayoutProperties(RecordTypeEnum type, LayoutTypeEnum layout, List<PropertyUnit> list, List<CustomFieldDefinition> customFieldSchema, bool isForPageLayout = false)
        {
            // Only Item records get the subtype properties, and only for the Roles layout or a
            // page layout.
            if (type == RecordTypeEnum.Item && ((layout == LayoutTypeEnum.Roles) || isForPageLayout))
            {

                // The Roles layout builds the subtypes with the Editor layout; page layouts use
                // the requested layout.
                LayoutTypeEnum layout2 = LayoutTypeEnum.Editor;
                if (isForPageLayout)
                {
                    layout2 = layout;
                }



                // Keys are recomputed before each subtype so units already added by earlier
                // subtypes are skipped too. Example: a key built by both JobItem and PartItem is
                // kept only from JobItem, which comes first.
                var baseProperties = list.Select(i => i.Key).ToList();

                //job
                var JobItemSubSchema = BuildPropertyUnits(RecordTypeEnum.JobItem, customFieldSchema, layout2).Where(i => !baseProperties.Contains(i.Key)).ToList();
                // Each AddRange appends to the caller's list in place.
                list.AddRange(JobItemSubSchema);

                //assemblyitem
                baseProperties = list.Select(i => i.Key).ToList();
                var AssemblyItemSubSchema = BuildPropertyUnits(RecordTypeEnum.AssemblyItem, customFieldSchema, layout2).Where(i => !baseProperties.Contains(i.Key)).ToList();
                list.AddRange(AssemblyItemSubSchema);

                //nonpartitem
                baseProperties = list.Select(i => i.Key).ToList();
                var NonPartItemSubSchema = BuildPropertyUnits(RecordTypeEnum.NonPartItem, customFieldSchema, layout2).Where(i => !baseProperties.Contains(i.Key)).ToList();
                list.AddRange(NonPartItemSubSchema);

                //partitem
                baseProperties = list.Select(i => i.Key).ToList();
                var PartItemSubSchema = BuildPropertyUnits(RecordTypeEnum.PartItem, customFieldSchema, layout2).Where(i => !baseProperties.Contains(i.Key)).ToList();
                list.AddRange(PartItemSubSchema);

                //serviceitem
                baseProperties = list.Select(i => i.Key).ToList();
                var ServiceItemSubSchema = BuildPropertyUnits(RecordTypeEnum.ServiceItem, customFieldSchema, layout2).Where(i => !baseProperties.Contains(i.Key)).ToList();
                list.AddRange(ServiceItemSubSchema);

                //otherchargeitem
                baseProperties = list.Select(i => i.Key).ToList();
                var OtherChargeItemSubSchema = BuildPropertyUnits(RecordTypeEnum.OtherChargeItem, customFieldSchema, layout2).Where(i => !baseProperties.Contains(i.Key)).ToList();
                list.AddRange(OtherChargeItemSubSchema);

                //kititem
                baseProperties = list.Select(i => i.Key).ToList();
                var KitItemSubSchema = BuildPropertyUnits(RecordTypeEnum.KitItem, customFieldSchema, layout2).Where(i => !baseProperties.Contains(i.Key)).ToList();
                list.AddRange(KitItemSubSchema);

            }

        }

        /// <summary>
        /// load properties for complex objects
        /// </summary>
        /// <param name="session"></param>
        /// <param name="types"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public List<PropertyUnit> LoadPropertiesForComplexObjects(SessionInfo session, RecordTypeEnum[] types, LayoutTypeEnum layout)
        {
            // Builds through DataServiceHelper.GetPropertyUnits with the session given here rather
            // than the instance session.
            var list = new List<PropertyUnit>();
            for (int i = 0; i < types.Length; i++)
            {
                var ranged = DataServiceHelper.GetPropertyUnits(session, types[i], layout);
                // Earlier record types in the array win on duplicate keys; later ones only add
                // keys not yet present.
                var baseProperties = list.Select(u => u.Key).ToList();
                var LocationReportFilters = ranged.Where(u => !baseProperties.Contains(u.Key)).ToList();
                list.AddRange(LocationReportFilters);
            }
            return list;
        }

        /// <summary>
        /// sets the string length if applicable or available
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="pinfo"></param>
        private void GetStringLen(PropertyUnit prop, PropertyInfo pinfo)
        {
            // Only string-typed units get a length; the child type name takes precedence and the
            // comparison ignores case.
            if ((string.IsNullOrEmpty(prop.ChildDataType) ? prop.ParentDataType : prop.ChildDataType).ToLower() == "string")
            {
                if (prop.DateType == DataTypeEnum.ncMemo)
                {

                    // Memo units always get 4000, whatever StringLengthAttribute says.
                    prop.StringLen = 4000;
                    return;
                }

                var att = DataServiceHelper.GetObjectAttribute(pinfo, "", typeof(StringLengthAttribute));
                if (att != null)
                {
                    // Otherwise the StringLengthAttribute maximum is used when present.
                    prop.StringLen = ((StringLengthAttribute)att).MaximumLength;
                    return;
                }

                // Strings without an attribute default to 50.
                prop.StringLen = 50;
            }
        }

        //Get NCExcludeFromImport
        private bool GetExcludeFromImport(PropertyInfo prop, RecordTypeEnum currenType)
        {
            // Only the first NCExcludeFromImport attribute is used; without one the property is
            // importable.
            var excludeFromImport = prop.GetCustomAttributes(typeof(NCExcludeFromImport), true);
            if (excludeFromImport.Length == 0)
            {
                return false;
            }
            NCExcludeFromImport NCExcludeFromImportattr = (NCExcludeFromImport)excludeFromImport[0];
            // A non-empty exception list makes the attribute apply to every record type except
            // those listed. Example: Exceptions containing SalesOrderLineItem gives false for that
            // type and true for all others.
            if (NCExcludeFromImportattr.Exceptions != null && NCExcludeFromImportattr.Exceptions.Length != 0)
            {
                if (NCExcludeFromImportattr.Exceptions.Contains(currenType))
                {
                    return false;
                }
                return true;
            }
            // An attribute with no exceptions excludes the property for every record type.
            return true;
        }

        /// <summary>
        /// The first NCInlineEditDirective found supplies the directive; properties without one get
        /// none.
        /// </summary>
        private InlineEditDirectiveEnum GetInlineEditDirective(PropertyInfo prop)
        {
            if (prop.GetCustomAttributes(typeof(NCInlineEditDirective), true).Count() != 0)
            {
                return ((NCInlineEditDirective)(prop.GetCustomAttributes(typeof(NCInlineEditDirective), true)).First()).Directive;
            }
            return InlineEditDirectiveEnum.none;
        }


        #endregion
    }
}
