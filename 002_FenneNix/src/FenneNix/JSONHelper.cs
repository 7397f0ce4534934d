/*
 * Wraps two JSON serializers. JavaScriptSerializer is used as is, or with its length limit raised
 * to int.MaxValue. Newtonsoft is used with TypeNameHandling.Auto, which writes a $type property
 * wherever a value's runtime type differs from its declared type and reads it back when
 * deserializing. SerializeByRecordType and DeserializeByRecordType choose the concrete model type
 * from a RecordTypeEnum, so a record written with one enum value must be read back with the same
 * value. JsonHelperExtensions exposes three of the conversions as extension methods.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace FenneNix
{
	public class JsonHelper
	{

		/// <summary>
		/// JavaScriptSerializer's default length limit applies, and longer output throws
		/// InvalidOperationException.
		/// </summary>
		public static string ToJSON<T>(T obj)
		{
			JavaScriptSerializer js = new JavaScriptSerializer();
			return js.Serialize(obj);
		}

		public static string ToJSONMax<T>(T obj)
		{
			JavaScriptSerializer js = new JavaScriptSerializer();
			// The limit is raised so that large object graphs serialize without that exception.
			js.MaxJsonLength = int.MaxValue;
			return js.Serialize(obj);
		}

		public static string ToJSONAuto<T>(T obj)
		{
			var isoConvert = new Newtonsoft.Json.Converters.IsoDateTimeConverter();
			JsonSerializerSettings sets = new JsonSerializerSettings()
			{
				TypeNameHandling = TypeNameHandling.Auto
			};
			// The obj is passed as object with no declared type, so the root gets no $type under
			// Auto; only nested values whose runtime type differs from their property type, such
			// as a base-class property holding a subclass, get one.
			return JsonConvert.SerializeObject(obj, sets);
		}

		public static T ToObjectMax<T>(string str)
		{
			JavaScriptSerializer js = new JavaScriptSerializer();
			// This is needed to read text written by ToJSONMax, which may exceed the default limit
			// ToObject keeps.
			js.MaxJsonLength = int.MaxValue;
			return js.Deserialize<T>(str);
		}

		public static T ToObject<T>(string str)
		{
			JavaScriptSerializer js = new JavaScriptSerializer();
			return js.Deserialize<T>(str);
		}

		public static T ToObjectAuto<T>(string str)
		{
			JsonSerializerSettings sets = new JsonSerializerSettings()
			{
				TypeNameHandling = TypeNameHandling.Auto
			};
			// The $type names in the text decide which types are created, so the input should be
			// ToJSONAuto output for the same T.
			return JsonConvert.DeserializeObject<T>(str, sets);
		}

		/// <summary>A dictionary as a JSON object (keys of any type written as property names).</summary>
		public static string DictionaryToJson<T>(T dictionary) where T : System.Collections.IDictionary
		{
			// Unlike ToJSONAuto, this writes no type names.
			return JsonConvert.SerializeObject(dictionary);
		}

		public static string CleanJavaScriptString(string stringToClean)
		{
			JavaScriptSerializer js = new JavaScriptSerializer();
			// Serializing a string returns it quoted and escaped, so He said "hi" comes back with
			// surrounding quotes and \" for each inner quote. Callers get those quotes too.
			return js.Serialize(stringToClean);
		}
		/// <summary>
		/// puts in record type notation for more generic models.
		/// </summary>
		public static string SerializeByRecordType(object obj, RecordTypeEnum recordType)
		{
			// obj is cast to the type named by recordType, so an obj of another type throws
			// InvalidCastException.
			switch (recordType)
			{
				
				case RecordTypeEnum.SalesOrder:
					return ToJSONAuto<SalesOrder>((SalesOrder)obj);
				case RecordTypeEnum.Quote:
					return ToJSONAuto<Quote>((Quote)obj);
				case RecordTypeEnum.PurchaseOrder:
					return ToJSONAuto<PurchaseOrder>((PurchaseOrder)obj);
				case RecordTypeEnum.WorkOrder:
					return ToJSONAuto<WorkOrder>((WorkOrder)obj);
				case RecordTypeEnum.Disassembly:
					return ToJSONAuto<Disassembly>((Disassembly)obj);
				case RecordTypeEnum.ShipDoc:
					return ToJSONAuto<ShipDoc>((ShipDoc)obj);
				case RecordTypeEnum.CustomerReturn:
					return ToJSONAuto<CustomerReturn>((CustomerReturn)obj);
				case RecordTypeEnum.Receiver:
					return ToJSONAuto<Receiver>((Receiver)obj);
				case RecordTypeEnum.VendorReturn:
					return ToJSONAuto<VendorReturn>((VendorReturn)obj);
				case RecordTypeEnum.Adjustment:
					return ToJSONAuto<Adjustment>((Adjustment)obj);
					
				case RecordTypeEnum.Count:
					return ToJSONAuto<Count>((Count)obj);

				case RecordTypeEnum.Transfer:
					return ToJSONAuto<Transfer>((Transfer)obj);

				case RecordTypeEnum.RepairOrder:
					return ToJSONAuto<RepairOrder>((RepairOrder)obj);
				case RecordTypeEnum.RepairOrderLineItem:
					return ToJSONAuto<RepairOrderLineItem>((RepairOrderLineItem)obj);
				case RecordTypeEnum.RepairOrderItemProblemCode:
					return ToJSONAuto<RepairOrderItemProblemCode>((RepairOrderItemProblemCode)obj);
				case RecordTypeEnum.ValueAdjustment:
					return ToJSONAuto<ValueAdjustment>((ValueAdjustment)obj);
				// Values not listed here throw, so a new record type needs a case in both
				// switches.
				default:
					throw new System.ArgumentOutOfRangeException("recordType");
			}
		}

		public static object DeserializeByRecordType(string json, RecordTypeEnum recordType)
		{
            // The result is typed as object, so callers cast it to the type that matches
            // recordType.
            switch (recordType)
            {
                case RecordTypeEnum.SalesOrder:
                    return ToObjectAuto<SalesOrder>(json);
                case RecordTypeEnum.Quote:
                    return ToObjectAuto<Quote>(json);
                case RecordTypeEnum.PurchaseOrder:
                    return ToObjectAuto<PurchaseOrder>(json);
                case RecordTypeEnum.WorkOrder:
                    return ToObjectAuto<WorkOrder>(json);
                case RecordTypeEnum.Disassembly:
                    return ToObjectAuto<Disassembly>(json);
                case RecordTypeEnum.ShipDoc:
                    return ToObjectAuto<ShipDoc>(json);
                case RecordTypeEnum.CustomerReturn:
                    return ToObjectAuto<CustomerReturn>(json);
                case RecordTypeEnum.Receiver:
                    return ToObjectAuto<Receiver>(json);
                case RecordTypeEnum.VendorReturn:
                    return ToObjectAuto<VendorReturn>(json);
                case RecordTypeEnum.Adjustment:
                    return ToObjectAuto<Adjustment>(json);
                case RecordTypeEnum.Count:
                    return ToObjectAuto<Count>(json);

                case RecordTypeEnum.Transfer:
                    return ToObjectAuto<Transfer>(json);
                case RecordTypeEnum.RepairOrder:
                    return ToObjectAuto<RepairOrder>(json);
                case RecordTypeEnum.RepairOrderLineItem:
                    return ToObjectAuto<RepairOrderLineItem>(json);
                case RecordTypeEnum.RepairOrderItemProblemCode:
                    return ToObjectAuto<RepairOrderItemProblemCode>(json);
                case RecordTypeEnum.ValueAdjustment:
                    return ToObjectAuto<ValueAdjustment>(json);

                default:
                    throw new System.ArgumentOutOfRangeException("recordType");

            }
        }

		public static string SerializeDictionary(Dictionary<string, object> dict)
		{
			// The output is indented Newtonsoft JSON with no type names.
			return JsonConvert.SerializeObject(dict, Newtonsoft.Json.Formatting.Indented);
		}

	}

	/// <summary>JsonHelper's conversions called on the value itself (obj.ToJSON(), json.ToObject&lt;T&gt;()).</summary>
	public static class JsonHelperExtensions
	{
		/// <summary>
		/// Because T is unconstrained, this applies to every value, and it keeps
		/// JavaScriptSerializer's default length limit.
		/// </summary>
		public static string ToJSON<T>(this T obj)
		{
			return JsonHelper.ToJSON(obj);
		}

		public static string ToJSONAuto<T>(this T obj)
		{
			return JsonHelper.ToJSONAuto(obj);
		}

		/// <summary>
		/// This applies to any string and uses JavaScriptSerializer with its default length limit,
		/// not the raised one.
		/// </summary>
		public static T ToObject<T>(this string str)
		{
			return JsonHelper.ToObject<T>(str);
		}
	}
}
