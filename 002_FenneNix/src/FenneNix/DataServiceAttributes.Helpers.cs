/*
 * Supports the generic data service with four jobs: building a count query that checks whether a
 * column value is already used, computing the next id from the table's current maximum, rewriting
 * hierarchical FullName values down a tree of rows, and filling attributed properties by loading
 * related unit-of-measure, customer address or vendor address records. The SQL is assembled by
 * concatenation against the instance's table name and id column. The FullName rewrite recurses
 * through one shared connection and handles each level's descendants before that level's own
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public partial class DataServiceAttributes<T> where T : new()
    {
      

        internal string BuildUniqueSql(string searchValue, string column,  string idColumn, int id, string parentReferenceFilter)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Declare @SearchValue nvarchar(max)");
            // The search value goes in verbatim after "Set @SearchValue =", so the caller must
            // pass it already formatted as a SQL literal.
            builder.AppendLine(string.Format("Set @SearchValue = {0}", searchValue));
            builder.AppendLine(string.Format("SELECT COUNT(*) FROM [{0}]", _tablename));
            builder.AppendLine(string.Format(" WHERE {0} = @SearchValue", column));

            // An id of zero or less adds no exclusion. For example, id 5 appends " AND IdCol !=
            // 5", so the row being edited does not count against itself.
            if (id > 0)
            {
                builder.AppendLine(string.Format(" AND {0} != {1}", idColumn, id));
            }

            // The filter text is appended as-is, and its Length is read here, so it must be
            // non-null. An empty string adds nothing.
            if (parentReferenceFilter.Length > 0)
            {
                builder.AppendLine(parentReferenceFilter);
            }


            return builder.ToString();
        }
        internal int GetNextID()
        {
            DBConn a_db = AppSession.GetDBContext();
            int retData = 0;
            string strSQL = "";

            // ISNULL makes an empty table yield 1. If the maximum id is 41, the result is 42.
            strSQL = " SELECT ISNULL(Max(" + IdCol + " ),0) + 1  FROM " + TableName;
            using (a_db.Connection)
            {
                retData = Convert.ToInt32(a_db.ExecScalar(strSQL));
            }

            return retData;
        }
        private void UpdateChildrenNames(int parentId, string parentName, DBConn db)
        {
            List<EntityRef> entityRef = new List<EntityRef>();
            try
            {
                // Direct children are the rows whose stored FullName equals the parent's stored
                // FullName plus ':' plus their own Name.
                var strSql = "select " + IdCol + ",[Name] from " + TableName + " where FullName =  (select FullName from " + TableName +" where "+ IdCol + "=" + parentId + " ) + ':' + [Name]";
                SqlDataReader rdr;
                rdr = db.ExecReader(strSql);
                while (rdr.Read())
                {
                    entityRef.Add(new EntityRef() { Id = FenneNix.DBFunc.DBInt32Value(rdr, IdCol, 0), Name = FenneNix.DBFunc.DBStringValue(rdr, "Name", "") });
                }
                // The reader is closed before recursing because the same connection runs the
                // nested queries and the update.
                rdr.Close();

                //look for children
                foreach (var child in entityRef)
                {
                    // Children recurse before this level's update because a grandchild is matched
                    // against its parent's old stored FullName. For example, a parent renamed to
                    // "A:X" finds child "Old:B"; the grandchild is found while that child is still
                    // "Old:B", and only afterwards is the child set to "A:X:B".
                    UpdateChildrenNames(child.Id, parentName + ":" + child.Name, db);
                }

                if (entityRef.Count != 0)
                {
                    // Each matched row gets parentName, quoted by FixString, joined to its own
                    // Name with ':'.
                    strSql = "update " + TableName + " SET FullName = " + FenneNix.DBFunc.FixString(parentName,false) + "+ ':' + Name Where " + IdCol + " IN (";
                    strSql = strSql + (string.Join(",", entityRef.Select(x => x.Id.ToString()).ToArray())) + ")";
                    db.ExecNonQuery(strSql);
                }

            }
            catch
            {
                throw;

            }
        }

        internal void PopulatePropetiesExtension(Object data, PropertyInfo p)
        {
            // First throws if the property carries no NCPropetiesExt attribute.
            var attr = (NCPropetiesExt)p.GetCustomAttributes(typeof(NCPropetiesExt), true).First();

            switch (attr.TableName)
            {
                case "tblUnitOfMeasure":
                    UomService _uomSrv;
                    Uom _item;

                    _uomSrv = new UomService(AppSession);
                    var value = DataServiceHelper.GetNestedPropertyValue(data, attr.PrimaryValueProperty, null, false);
                    _item = _uomSrv.LoadByItem(value);

                    // The unit's Name becomes Description and its Abbreviation becomes Name.
                    var _EntityRef = new EntityRef()
                    {
                        Id = _item.Id,
                        Description = _item.Name,
                        Name = _item.Abbreviation
                    };

                    data.GetType().GetProperty(p.Name).SetValue(data, _EntityRef, null);
                    break;
                case "tblAddresses":
                    // A Contact without an AddressRef leaves the property unchanged.
                    if (data is Contact) { if (((Contact)data).AddressRef == null) { return; } }
                    CustomerAddress item;
                    CustomerAddressService _customerAddressSrv = new CustomerAddressService(AppSession);

                    int customerId = DataServiceHelper.GetNestedPropertyValue(data, attr.SecondaryValueProperty, null, false);
                    int addressId = DataServiceHelper.GetNestedPropertyValue(data, attr.PrimaryValueProperty, null, false);

                    item = _customerAddressSrv.Load(customerId, addressId);
                    // The address is copied only into a CustomerAddress property: a fresh instance
                    // is assigned, read back and filled. For any other property type, the loaded
                    // item is not used.
                    if (p.PropertyType == typeof(CustomerAddress))
                    {
                      
                        data.GetType().GetProperty(p.Name).SetValue(data, new CustomerAddress(), null);
                        
                        CustomerAddress tdata = (CustomerAddress)data.GetType().GetProperty(p.Name).GetValue(data, null);

                        ReflectionHelper.CopyCommonProperties(item, tdata);
                    }
                   
                    break;

                // Any other table name is treated as a vendor address. The secondary value goes to
                // Load first and the primary value second.
                default:
                    VendorAddress vendAddress;
                    VendorAddressService _vendAddressSrv = new VendorAddressService(AppSession);
                    int id = DataServiceHelper.GetNestedPropertyValue(data, attr.SecondaryValueProperty, null, false);
                    int vendId = DataServiceHelper.GetNestedPropertyValue(data, attr.PrimaryValueProperty, null, false);
                    vendAddress = _vendAddressSrv.Load(id, vendId);
                    if (p.PropertyType == typeof(Address))
                    {
                        Address newAddress;
                        data.GetType().GetProperty(p.Name).SetValue(data, new Address(), null);
                        newAddress = (Address)data.GetType().GetProperty(p.Name).GetValue(data, null);
                        ReflectionHelper.CopyCommonProperties(vendAddress, newAddress);
                    }
                  
                    break;


            }
        }

    }
}
