/*
 * Persists dependency allocations by writing a dependency id and a quantity directly onto the row
 * of the document table that the allocation belongs to. Reads go through the base service, which
 * uses the elvodex_qryDependencyAllocation source keyed by Id. Save maps the record type to a
 * table and key column, then builds and runs one UPDATE statement. SaveBatch calls Save once per
 * item, so each item gets its own execute and connection close. Load narrows the base filter load
 * to one table id and record type, and Delete is refused.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class DependencyAllocationService : DataServiceAttributes<DependencyAllocation>
    {
        public DependencyAllocationService(SessionInfo session)
            : base(session, "elvodex_qryDependencyAllocation", "Id", RecordTypeEnum.DependencyAllocation, true)
        {
        }


        public override DependencyAllocation Save(DependencyAllocation data)
        {
            // Placeholders: {0} is the table, {1} the dependency id or null, {2} the quantity, {3}
            // the key column and {4} the row id.
            string sql = "Update {0} set DepId = {1}, DepQty = {2} where {3} = {4}";
            string tableName = string.Empty;
            string field = string.Empty;

            // Record types not listed here leave tableName and field as empty strings, and the
            // statement is still formatted with them.
            switch (data.RecordType)
            {
                case RecordTypeEnum.WorkOrder:
                    tableName = "tblWorkOrder";
                    field = "WOID";
                    break;
                case RecordTypeEnum.ShipDocLineItem:
                    tableName = "tblShipDocItem";
                    field = "SDICntr";
                    break;
                case RecordTypeEnum.ReceiverLineItem:
                    tableName = "tblBillItem";
                    field = "BItemID";
                    break;
                case RecordTypeEnum.WorkOrderComponent:
                    tableName = "tblWOComponent";
                    field = "WOCID";
                    break;
            }

            // A DependencyId of 0 is written as SQL null to clear the link. The quantity is stored
            // as an absolute value, so -5 and 5 both store 5.
            sql = string.Format(sql
                                , tableName
                                , data.DependencyId == 0 ? "null" : data.DependencyId.ToString()
                                , DBFunc.FixNonString(Math.Abs(data.QuantityAllocated))
                                , field
                                , data.TableId);
            
            try
            {
                DB.ExecNonQuery(sql);

                return data;
            }
            finally
            {
                // The connection is closed whether or not the update throws, and any exception
                // still reaches the caller.
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override bool Delete(int id)
        {
            // This service does not delete allocations; every call throws.
            throw new InvalidOperationException();
        }

        public DependencyAllocation Load(int tableId, RecordTypeEnum recordType)
        {
            List<FilterField> filter = new List<FilterField>();
            // Both filters are hidden and compare as integers, and the record type is passed as
            // its numeric enum value.
            filter.Add( new FilterField() { IsHidden = true, PropertyName = "TableId", FieldType = DataTypeEnum.ncInt, FilterValueArray = tableId.ToString() });
            filter.Add(new FilterField() { IsHidden = true, PropertyName = "RecordType", FieldType = DataTypeEnum.ncInt, FilterValueArray = string.Format("{0}", (int)recordType) });

            return Load(filter);
        }

        internal void SaveBatch(List<DependencyAllocation> batch)
        {
            // Items are saved in list order; if one throws, the loop stops and the earlier items
            // stay written.
            foreach(DependencyAllocation dListItem in batch)
            {
                Save(dListItem);
            }
        }
    }
}
