/*
 * Loads documents and layout property lists for a tenant, reading CacheManager first and filling
 * it on a miss. GetDocFromCache picks a loader by record type. GetPropertyUnits builds units
 * either for a complex object spread over several record types or for one type with its custom
 * field schema. That schema comes from GetCustomFieldSchema, which uses a fixed table name from
 * GetExceptionTableName when there is one and otherwise asks the type's service. Cache keys join
 * the tenant id with the record type and either the document number or the layout, so entries are
 * kept apart per tenant.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.UI.WebControls;
using NLog;


namespace FenneNix
{
    public partial class DataServiceHelper
    {
        /// <summary>
        /// Returns the cached document or loads it on a miss, so the runtime type of the result
        /// depends on which branch loaded it.
        /// </summary>
        public static object GetDocFromCache(int docNo, RecordTypeEnum tranType, SessionInfo session)
        {
            string cacheKey = CacheManager.ConstructKey(session.TenantId, tranType, docNo);
            dynamic o = null;

            o = CacheManager.GetCache(cacheKey);

            if (o == null)
            {
                // Disassembly and WorkOrder load through LoadByDocNo on the service that
                // GetService returns, not through LoadAll.
                if (tranType == RecordTypeEnum.Disassembly || tranType == RecordTypeEnum.WorkOrder)
                {//These cases have to return properly because they have two services.
                    dynamic service = GetService(tranType, session);
                    o = service.LoadByDocNo(docNo);
                }
                else if (tranType == RecordTypeEnum.SalesOrder || tranType == RecordTypeEnum.Quote ||
                    tranType == RecordTypeEnum.ShipDoc || tranType == RecordTypeEnum.CustomerReturn ||
                    tranType == RecordTypeEnum.Receiver || tranType == RecordTypeEnum.VendorReturn ||
                    tranType == RecordTypeEnum.RepairOrder)
                {
                    //Load All overrides here
                    dynamic service = GetService(tranType, session);
                    o = service.LoadAll(docNo);
                }
                else if (tranType == RecordTypeEnum.Count)
                {
                    CountService service = new CountService(session);
                    o = service.Load(docNo);
                }
                else
                {
                    // Any other type is built with its parameterless constructor from GetType and
                    // then loads itself; a type without such a constructor makes Activator throw
                    // before anything is cached.
                    o = Activator.CreateInstance(GetType(tranType));
                    o.Load(docNo);
                }

                // Whatever the chosen branch produced is stored under the key, with 10 passed as
                // the lifetime.
                CacheManager.SetCache(cacheKey, o, 10);
            }

            return o;
        }

        /// <summary>
        /// ignoreCache only skips the cache read, so a rebuilt simple list still overwrites the
        /// entry; isForPageLayout skips the read, the write and the complex-object path.
        /// </summary>
        public static List<PropertyUnit> GetPropertyUnits(SessionInfo session, RecordTypeEnum type, LayoutTypeEnum layout = LayoutTypeEnum.FullList, List<CustomFieldDefinition> customFieldSchema = null,
            bool isForPageLayout = false, bool ignoreCache = false)
        {

            List<PropertyUnit> propertyUnits = new List<PropertyUnit>();

            string key = CacheManager.ConstructKey(session.TenantId, type, layout);
            List<PropertyUnit> cachedUnits = null;

            if (!ignoreCache && !isForPageLayout)
                cachedUnits = (List<PropertyUnit>)CacheManager.GetCache(key);
            if (cachedUnits != null)
            {
                propertyUnits = cachedUnits;
            }
            else
            {
                LayoutHelper layoutHelper = new LayoutHelper(session);
                //The switch
                bool treatAsSimple = true;

                //We have to go different rout to get this table instead. 
                if (!isForPageLayout)//treat adding and editing one the same, based on the buildings need. 
                {
                    RecordTypeEnum[] recordTypes = GetRecordTypesForComplexObject(type, layout);
                    // For example, if two record types come back, the units come from
                    // LoadPropertiesForComplexObjects and treatAsSimple stays false, so that list
                    // is never written to the cache and is rebuilt on each call.
                    if (recordTypes.Length > 1)//if we treat this as a single object, then skip.
                    {
                        treatAsSimple = false;
                        propertyUnits = layoutHelper.LoadPropertiesForComplexObjects(session, recordTypes, layout);
                    }
                }

                if (treatAsSimple)
                {
                    // A schema passed in by the caller is reused, and a type equal to the enum's
                    // zero value gets no schema lookup.
                    if (customFieldSchema == null && type != 0)
                        customFieldSchema = GetCustomFieldSchema(session, type);

                    propertyUnits = layoutHelper.BuildPropertyUnits(type, customFieldSchema, layout);
                    layoutHelper.LoadCustomLayoutProperties(type, layout, propertyUnits, customFieldSchema, isForPageLayout);

                    if (!isForPageLayout)//the layout editor's units are built afresh, so a saved layout or a new custom field shows at once 
                        CacheManager.SetCache(key, propertyUnits, 180);
                }
            }

            return propertyUnits;
        }

        public static List<CustomFieldDefinition> GetCustomFieldSchema(SessionInfo session, RecordTypeEnum type)
        {
            //Some things don't have custom fields. Only a few edge cases have it as different to the standard documents.
            if (type == RecordTypeEnum.Company)
                return null;

            string tableName = GetExceptionTableName(type);
            // An empty name means the type has no fixed table, so its service supplies the
            // definitions.
            if (tableName.Length > 0)
            {
                CustomFieldDataService customService = new CustomFieldDataService(session);
                return customService.LoadCustomFieldSchema(false, new string[] { tableName });
            }
            else
            {
                // Any exception, whether from GetService or from a service with no
                // GetCustomFieldDefinitions member, is turned into a null schema.
                try
                {
                    dynamic service = GetService(type, session);
                    return service.GetCustomFieldDefinitions();
                }
                catch
                {//Not all services have custom fields. 
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps a few line-item and link record types to fixed table names; every other type gets
        /// an empty string, which GetCustomFieldSchema reads as a sign to ask the service.
        /// </summary>
        public static string GetExceptionTableName(RecordTypeEnum type)
        {
            string tableName = string.Empty;

            //Sales
            if (type == RecordTypeEnum.SalesOrderLineItem)
                tableName = "tblSalesOrderItem";
            else if (type == RecordTypeEnum.PurchaseOrderLineItem)
                tableName = "tblPOItem";
            else if (type == RecordTypeEnum.AdjustmentLineItem)
                tableName = "tblAdjItem";
            else if (type == RecordTypeEnum.ShipDocLineItem)
                tableName = "tblShipDocItem";
            else if (type == RecordTypeEnum.ReceiverLineItem)
                tableName = "tblBillItem";
            else if (type == RecordTypeEnum.CustomerLedgerOrderLinkPayment)
                tableName = "CustomerLedgerOrderLink";
            return tableName;
        }
    }
}
