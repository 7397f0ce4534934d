/*
 * Reads reflection metadata from record objects to drive UI and query building. It resolves
 * one-level dotted property paths ("Parent.Child"), reads UIHint, Display and class-level
 * attributes, and takes labels for "CustomField.X" paths from a record's CustomFields list. Other
 * helpers map record types for role checks, map CLR type names to DataTypeEnum, build extra SQL
 * filter clauses from a record's parent reference, and cache documents. The dotted-path helpers
 * split on dots and use only the first two segments, so "A.B.C" resolves as "A.B".
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Data.SqlClient;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public partial class DataServiceHelper
	{
		#region "Reflection Helpers"

		/// <summary>
		/// Returns the PropertyInfo of a property even if it is a 1 level nested property
		/// </summary>
		/// <param name="nestedProperty"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public static PropertyInfo GetNestedPropertyInfo(string nestedProperty, dynamic data)
		{
			// A nested path whose first segment ReflectionHelper.IsProperty rejects yields null
			// instead of throwing.
			if (IsNestedProperty(nestedProperty))
			{
				if (ReflectionHelper.IsProperty(data, nestedProperty.Split('.')[0]))
				{
					// For "Customer.Name", data becomes the value of data.Customer and the lookup
					// continues with "Name". That value may be null, which the check below
					// handles.
					data = data.GetType().GetProperty(nestedProperty.Split('.')[0]).GetValue(data, null);
					nestedProperty = nestedProperty.Split('.')[1];
				}
				else
					return null;
			}
			if (data != null)
			{
				// The runtime type of the resolved value is used, so properties declared on a
				// subclass are found. An unknown name yields null.
				return data.GetType().GetProperty(nestedProperty);
			}
			return null;
		}

		/// <summary>
		/// Returns whether or not the specified property is nested.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public static bool IsNestedProperty(string propertyName)
		{
			// Any dot counts as nested. A null name throws.
			return (propertyName.Split('.').Length > 1);
		}

		/// <summary>
		/// Returns whether or not the specified property is a "CustomField" property.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public static bool IsCustomFieldProperty(string propertyName)
		{
			// The match on the first segment is exact and case-sensitive, and a bare "CustomField"
			// with no dot also counts.
			return (propertyName.Split('.')[0] == "CustomField");
		}

		public static string GetUiHint(object data, string propertyName)
		{
			string retUiHint = String.Empty;
			UIHintAttribute uiHintAttribute = null;

			// The property must exist on data's runtime type under the flags
			// ReflectionHelper.GetFlags(false) returns. Inherited attributes are included.
			object[] attributes = data.GetType().GetProperty(propertyName, ReflectionHelper.GetFlags(false)).GetCustomAttributes(typeof(UIHintAttribute), true);
			if (attributes.Count() != 0)
			{
				uiHintAttribute = (UIHintAttribute)attributes.FirstOrDefault();
				retUiHint = uiHintAttribute.UIHint;
			}
			return retUiHint;
		}

		/// <summary>
		/// Returns control rules
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static NCDisplayHint GetNCDisplayHint(object data)
		{
			NCDisplayHint ncDisplayHint = null;
			// Reads class-level attributes, inherited ones included. Returns the first match, or
			// null when there is none.
			object[] attributes = data.GetType().GetCustomAttributes(typeof(NCDisplayHint), true);
			if (attributes.Count() > 0)
			{
				ncDisplayHint = (NCDisplayHint)attributes.FirstOrDefault();
			}
			return ncDisplayHint;
		}

		/// <summary>
		/// Returns an object attribute based on specified data as a property or not. No propertyName is needed if data is a PropertyInfo object.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="propertyName"></param>
		/// <param name="attribute"></param>
		/// <returns></returns>
		public static object GetObjectAttribute(object data, string propertyName, Type attribute)
		{
			object retAttr = null;
			object[] attributes = null;

			// A non-empty propertyName takes precedence even when data is a PropertyInfo. An empty
			// name with a PropertyInfo reads that property's own attributes, and otherwise the
			// class-level attributes are read. A null name throws here.
			if (propertyName.Length > 0)
			{
				attributes = data.GetType().GetProperty(propertyName).GetCustomAttributes(attribute, true);
			}
			else if (data is PropertyInfo)
			{
				attributes = ((PropertyInfo)data).GetCustomAttributes(attribute, true);
			}
			else
			{
				attributes = data.GetType().GetCustomAttributes(attribute, true);
			}

			if (attributes.Count() > 0)
			{
				retAttr = attributes.FirstOrDefault();
			}
			return retAttr;
		}

		/// <summary>
		/// Returns the Caption of a CustomField.
		/// </summary>
		/// <param name="record"></param>
		/// <param name="nestedProperty"></param>
		/// <returns></returns>
		public static string GetCustomFieldCaption(dynamic record, string nestedProperty)
		{
			string caption = string.Empty;
			// The record must expose a CustomFields property holding a List<CustomFieldData>, or
			// the cast fails.
			List<CustomFieldData> customFields = (List<CustomFieldData>)record.GetType().GetProperty("CustomFields").GetValue(record, null);
			if (customFields != null)
			{
				// "CustomField.Color" looks up the entry named "Color". A path without a dot fails
				// on this index.
				string customFieldName = nestedProperty.Split('.')[1];
				IEnumerable<CustomFieldData> cfList = customFields.Where(f => f.Name == customFieldName);
				if (cfList.Count() != 0)
				{
					// The first entry with an exact name match supplies the caption. No match, or
					// a null list, leaves the empty string.
					caption = cfList.FirstOrDefault().Caption;
				}
			}
			return caption;
		}

		/// <summary>
		/// Based on the DataAnnotations property attribute it will retrieve the associated caption/label.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public static string GetPropertyLabel(object data, string propertyName)
		{
			string label = string.Empty;

			if (IsCustomFieldProperty(propertyName))
			{
				// Custom-field paths skip DataAnnotations entirely.
				label = GetCustomFieldCaption(data, propertyName);
			}
			else
			{
				// Retrieve DataAnnotations
				if (IsNestedProperty(propertyName))
				{
					// The parent's value may be null, in which case the label stays the bare child
					// name set below.
					data = data.GetType().GetProperty(propertyName.Split('.')[0]).GetValue(data, null);
					propertyName = propertyName.Split('.')[1];
				}

				label = propertyName;

				if (data != null)
				{
					object[] attributes = data.GetType().GetProperty(propertyName).GetCustomAttributes(typeof(DisplayAttribute), true);
					if (attributes.Any())
					{
						DisplayAttribute displayAttr = (DisplayAttribute)attributes.FirstOrDefault();
						// Check to see if resourceType exist
						if (displayAttr != null && displayAttr.ResourceType != null)
						{
							// The label changes only when the Display attribute has a
							// ResourceType. The property name is the resource key, and
							// Display.Name on its own is never used.
							label = ReflectionHelper.GetResourceString(propertyName, displayAttr.ResourceType);
						}
					}
				}
			}


			return label;
		}

		public static string GetAutocompleteTextProperty(RecordTypeEnum type)
		{
			// Only PartItem and Customer get "Name" as their autocomplete text property. Every
			// other type gets an empty string.
			if (type == RecordTypeEnum.PartItem || type == RecordTypeEnum.Customer)
			{
				return ColumnsEnum.Name.ToString();
			}
			else
				return "";
		}

		public static string GetParentReferenceFilter(object data)
		{
			string type = data.GetType().Name;
			// Dispatch is on the runtime type's simple name, so a subclass with a different name
			// falls through to "". Each clause starts with " AND " so it can be appended to an
			// existing WHERE. For example, a Bin whose LocationRef.Id is 7 gives " AND LocId = 7".
			switch (type)
			{
				case "Bin":
					Bin bin = data as Bin;
					if (bin != null && bin.LocationRef != null)
					{
						return String.Format(" AND {0} = {1}", "LocId", bin.LocationRef.Id);
					}
					break;
				case "Contact":
					Contact cust = data as Contact;
					if (cust != null && cust.CustomerRef != null)
					{
						return String.Format(" AND {0} = {1}", "CustomerID", cust.CustomerRef.Id);
					}
					break;
				case "FormTemplate":
					FormTemplate ft = data as FormTemplate;
					if (ft != null)
					{
						// Enum values are written as their integer values.
						return String.Format(" AND {0} = {1} AND {2} = {3}", "TemplateType", (int)ft.TemplateType, "RecordType", (int)ft.RecordType);
					}
					break;
				case "EmailTemplate":
					EmailTemplate et = data as EmailTemplate;
					if (et != null)
					{
						return String.Format(" AND {0} = {1}", "TemplateType", (int)et.TemplateType);
					}
					break;
				case "DocStatus":
					DocStatus ds = data as DocStatus;
					if (ds != null)
					{
						return String.Format(" AND {0} = {1}", "TranTypeId", (int)ds.RecordType);
					}
					break;
			}
			return "";
		}

		#endregion

		/// <summary>
		/// Given a FilterField list it removes any FilterField with the property IsHidden set to true.
		/// </summary>
		/// <param name="filters"></param>
		public static void RemoveHiddenFilters(List<FilterField> filters)
		{
			// The caller's list is changed in place.
			filters.RemoveAll(f => f.IsHidden);
		}


		public static RecordTypeEnum GetRecordTypeEnumForRole(RecordTypeEnum rType)
		{
			int val = (int)rType;
			// Every value from 100 through 119 maps to Item. This test runs first, so it takes
			// precedence over the mappings below.
			if (val >= 100 && val < 120)
				return RecordTypeEnum.Item;

			switch (rType)
			{
				case RecordTypeEnum.ActivityHistory:
				case RecordTypeEnum.Task:
				case RecordTypeEnum.Event:
				case RecordTypeEnum.Log:
					return RecordTypeEnum.Activity;
			}

			if (rType == RecordTypeEnum.CustomerLedgerOrderLinkPayment)
				return RecordTypeEnum.Payment;

			if (rType == RecordTypeEnum.BOMComponent || rType == RecordTypeEnum.BOMStep || rType == RecordTypeEnum.BOMComponentStyleAlternate)
				return RecordTypeEnum.BOM;

			if (rType == RecordTypeEnum.KitComponent || rType == RecordTypeEnum.KitSelection)
				return RecordTypeEnum.KitItem;

			// Types without a mapping come back unchanged.
			return rType;
		}

		/// <summary>
		/// A "TextArea" hint is checked before the type name, so it always yields ncMemo.
		/// </summary>
		public static DataTypeEnum GetDataTypeByString(string datatype, string uhint = "")
		{
			// Quick convenience :)
			if (uhint == "TextArea")
				return DataTypeEnum.ncMemo;

			DataTypeEnum dataType = DataTypeEnum.ncString;

			// Lowercasing makes the match case-insensitive against CLR type names, so "DateTime"
			// becomes "datetime" and then ncDate. Unlisted types such as Int64 or Double stay
			// ncString, and a null datatype throws.
			string checkDataType = datatype.ToLower();
			if (checkDataType == "boolean")
			{
				dataType = DataTypeEnum.ncYesNo;
			}
			else if (checkDataType == "datetime")
			{
				dataType = DataTypeEnum.ncDate;
			}
			else if (checkDataType == "decimal")
			{
				dataType = DataTypeEnum.ncQuantity;
			}
			else if (checkDataType == "int32" || checkDataType == "int16")
			{
				dataType = DataTypeEnum.ncInt;
			}
			return dataType;
		}

		public static void SaveDocInCache(dynamic doc, SessionInfo session)
		{
			int tenantId = session.TenantId;
			RecordTypeEnum rType = ((IDoc)doc).TranType;
			// doc must implement IDoc. Putting the tenant in the key keeps equal document numbers
			// from different tenants apart.
			string key = CacheManager.ConstructKey(tenantId, rType, ((IDoc)doc).DocNo);
			CacheManager.SetCache(key, doc, 10);
		}

	}
}
