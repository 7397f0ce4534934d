/*
 * Builds the text of a SQL SELECT statement that loads one entity, by reading the attributes and
 * types of the entity's properties through reflection. Each property adds one or more SQLInfo
 * entries to a list, each pairing the property name with a column expression. The attribute-driven
 * passes run first and a final pass covers any property still missing from the list. The output is
 * the parameter declarations from SqlParameters (when any), then the non-empty column expressions,
 * then custom-field columns, then the text from BuildFromSQL. The first call with a CustomFields
 * property also fills the shared _custFieldSchema field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FenneNix
{
    public partial class DataServiceAttributes<T> where T : new()
    {
        /// <summary>
        /// Returns the full statement as one string. The columns come from data's runtime type, not
        /// from T, so properties declared on a subclass are included.
        /// </summary>
        internal string BuildLoadSQL(T data)
        {
            var sql = new StringBuilder();
            // Each entry ties an SQL fragment to a property name. An entry with an empty SQL
            // string only marks the property as handled: the final pass skips it and the SELECT
            // list leaves it out.
            var colsAndFrom = new List<SQLInfo>();
            // Properties marked NCExcludeFromLoad never add columns. This is a lazy query, so each
            // foreach below runs the reflection and filter again.
            var dataColumnDefinitions = data.GetType()
                .GetProperties(ReflectionHelper.GetFlags())
                .Where(p => p.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() == 0);
            // Built up front but only appended at the very end, after the column list.
            var baseTablesSQL = BuildFromSQL(data);

            #region NCJoinField

            // For each NCJoinField property, the key column of the joined table is read through
            // the table alias and renamed with the attribute's AsOrdinal names. For example, alias
            // C and key CustId give "[C].CustId AS " followed by AsOrdinalPrimary.
            foreach ( //Primary Key
                var prop in dataColumnDefinitions.Where(j => j.GetCustomAttributes(typeof(NCJoinField), true).Length != 0))
            {
                var jt = (NCJoinField)prop
                    .GetCustomAttributes(typeof(NCJoinField), true).First();
                colsAndFrom.Add(new SQLInfo
                {
                    Property = prop.Name,
                    SQL = "[" + jt.TableAlias + "]." + jt.PrimaryKey + " AS " + jt.AsOrdinalPrimary
                });
                // The name, description and external-id columns are optional and are added only
                // when the attribute names them.
                if (!string.IsNullOrEmpty(jt.PrimaryName))
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + jt.TableAlias + "]." + jt.PrimaryName + " AS " + jt.AsOrdinalName
                    });
                }

                if (!string.IsNullOrEmpty(jt.PrimaryDesc))
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + jt.TableAlias + "]." + jt.PrimaryDesc + " AS " + jt.AsOrdinalDesc
                    });
                }

                if (!string.IsNullOrEmpty(jt.ExternalIdCol))
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + jt.TableAlias + "]." + jt.ExternalIdCol + " AS " + jt.AsOrdinalExternalId
                    });
                }

                // A tax-code reference also reads three columns from the main table, named by a
                // prefix plus a fixed suffix. For example, prefix "Line" gives
                // [TableName].LineIsTaxable, LineFedTaxRate and LineStateTaxRate. These columns
                // have no alias.
                if (prop.PropertyType == typeof(LineItemSaleTaxCodeRef))
                {
                    var pom = jt.PrefixForLineItemSaleTaxCodeRef;
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + pom + "IsTaxable"
                    });
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + pom + "FedTaxRate"
                    });
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + pom + "StateTaxRate"
                    });
                }
            }

            #endregion NCJoinField

            #region NCRecordInfo

            // The record-info columns (creator, created date, modifier, modified date) come from
            // the main table. Any whose attribute value is an empty string is skipped.
            foreach (
                var prop in dataColumnDefinitions.Where(j => j.GetCustomAttributes(typeof(NCRecordInfoColumns), true).Length != 0))
            {
                // Marker entry, so the property counts as handled even if the attribute lists no
                // columns.
                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = string.Empty });
                var tr = (NCRecordInfoColumns)prop.GetCustomAttributes(typeof(NCRecordInfoColumns), true).First();

                if (tr.CreatedBy.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + tr.CreatedBy,
                    });
                }

                if (tr.CreatedDate.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + tr.CreatedDate,
                    });
                }

                if (tr.ModifiedBy.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + tr.ModifiedBy,
                    });
                }

                if (tr.ModifiedDate.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + tr.ModifiedDate,
                    });
                }
            }

            #endregion NCRecordInfo

            #region NCDocLineItemRef

            // Document line-item references read transaction type, document number and line number
            // when those are non-empty. Promise date and ship-to are also checked for null before
            // use.
            foreach (
                var prop in dataColumnDefinitions.Where(j => j.GetCustomAttributes(typeof(NCDocLineItemRef), true).Length != 0))
            {
                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = string.Empty });
                var docLineItemRefAttributes = (NCDocLineItemRef)prop.GetCustomAttributes(typeof(NCDocLineItemRef), true).First();
                if (docLineItemRefAttributes.TranType.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + docLineItemRefAttributes.TranType,
                    });
                }
                if (!string.IsNullOrEmpty(docLineItemRefAttributes.PromiseDate))
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + docLineItemRefAttributes.PromiseDate,
                    });
                }
                if (docLineItemRefAttributes.DocNo.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + docLineItemRefAttributes.DocNo,
                    });
                }
                if (docLineItemRefAttributes.LineNo.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + docLineItemRefAttributes.LineNo,
                    });
                }
                if (!string.IsNullOrEmpty(docLineItemRefAttributes.ShipToId))
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + docLineItemRefAttributes.ShipToId,
                    });
                }
            }

            #endregion NCDocLineItemRef

            #region NCDocRef

            // Same pattern as the line-item reference, limited to transaction type and document
            // number.
            foreach (
               var prop in dataColumnDefinitions.Where(j => j.GetCustomAttributes(typeof(NCDocRef), true).Length != 0))
            {
                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = string.Empty });
                var docRefAttributes = (NCDocRef)prop.GetCustomAttributes(typeof(NCDocRef), true).First();
                if (docRefAttributes.TranType.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + docRefAttributes.TranType,
                    });
                }
                if (docRefAttributes.DocNo.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + docRefAttributes.DocNo,
                    });
                }
            }

            #endregion NCDocRef

            #region NCSalesTaxInfoFields

            // Taxable amount and tax amount columns are read from the main table, unaliased.
            foreach (
               var prop in dataColumnDefinitions.Where(j => j.GetCustomAttributes(typeof(NCSalesTaxInfoFields), true).Length != 0))
            {
                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = string.Empty });
                var salestaxinfoAttributes = (NCSalesTaxInfoFields)prop.GetCustomAttributes(typeof(NCSalesTaxInfoFields), true).First();
                if (salestaxinfoAttributes.TaxableAmountField.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + salestaxinfoAttributes.TaxableAmountField
                    });
                }
                if (salestaxinfoAttributes.TaxAmountField.Length > 0)
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + salestaxinfoAttributes.TaxAmountField
                    });
                }
            }

            #endregion NCSalesTaxInfoFields

            #region NCJoinFieldExtension

            // Reads an extra column from a table joined by another property. att.PropertyName must
            // name a property of data that carries NCJoinField, or GetProperty or First fails.
            foreach (
                var prop in
                    dataColumnDefinitions.Where(j => j.GetCustomAttributes(typeof(NCJoinFieldExtension), true).Length != 0)
                )
            {
                var att = (NCJoinFieldExtension)prop.GetCustomAttributes(typeof(NCJoinFieldExtension), true).First();
                var jtp = (NCJoinField)data.GetType().GetProperty(att.PropertyName)
                    .GetCustomAttributes(typeof(NCJoinField), true).First();
                // The alias joins the property name and field name. For example, property
                // VendorExt with field Phone and join alias V gives "[V].[Phone] AS
                // VendorExt_Phone".
                colsAndFrom.Add(new SQLInfo
                {
                    Property = prop.Name,
                    SQL = "[" + jtp.TableAlias + "].[" + att.FieldName + "] AS " + prop.Name + "_" + att.FieldName
                });
            }

            #endregion NCJoinFieldExtension

            #region NCColumn

            // The column is bracketed and unaliased, so the result column carries the database
            // name from NCColumn.Name, not the property name. An empty Name adds nothing here, and
            // the property then falls through to the default pass.
            foreach (
                var prop in
                    dataColumnDefinitions.Where(j => j.GetCustomAttributes(typeof(NCColumn), true).Length != 0)
                )
            {
                var att = (NCColumn)prop.GetCustomAttributes(typeof(NCColumn), true).First();
                if (!string.IsNullOrEmpty(prop.Name) && !string.IsNullOrEmpty(att.Name))
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "].[" + att.Name + "]"
                    });
                }
            }

            #endregion NCColumn

            //E.g. PhysicalAddress\Address\AddressContact
            foreach (
                var prop in
                    dataColumnDefinitions.Where(
                        a =>
                            a.PropertyType == typeof(PhysicalAddress) || a.PropertyType == typeof(Address) ||
                            a.PropertyType == typeof(AddressContact) || a.PropertyType == typeof(CustomerAddress)))
            {
                //Extended Address Column
                if (prop.GetCustomAttributes(typeof(NCJoinAddressExt), true).Count() != 0)
                {
                    // Extended address: the columns come from the table joined by the property
                    // named in NCJoinAddressExt, not from the main table.
                    var jae = (NCJoinAddressExt)prop.GetCustomAttributes(typeof(NCJoinAddressExt), true).First();
                    var join = (NCJoinField)data.GetType().GetProperty(jae.PropertyName).GetCustomAttributes(typeof(NCJoinField), true).First();
                    // Both types are created only to list their properties, so each needs a public
                    // parameterless constructor.
                    var propertyContainer = Activator.CreateInstance(jae.ObjectType);
                    var thisPropertyInstance = Activator.CreateInstance(prop.PropertyType);
                    foreach (var dataProp in propertyContainer.GetType().GetProperties(ReflectionHelper.GetFlags()).Where(x => x.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() == 0))
                    {
                        
                        // A loadable property of the container type adds a column only when the
                        // address type has a property with the same name.
                        if (thisPropertyInstance.GetType().GetProperties()
                            .Where(v => v.Name == dataProp.Name)
                            .Count() > 0)
                        {
                            var colName = dataProp.Name;
                            // An NCColumn on the container property overrides the column name. The
                            // alias then uses that overridden name, for example "[A].[Addr1] AS
                            // ShipAddress_Addr1".
                            if (dataProp.GetCustomAttributes(typeof(NCColumn), true).Count() > 0)
                            {
                                var nc = (NCColumn)dataProp.GetCustomAttributes(typeof(NCColumn), true).First();
                                colName = nc.Name;
                            }
                            colsAndFrom.Add(new SQLInfo
                            {
                                Property = prop.Name,
                                SQL = "[" + join.TableAlias + "].[" + colName + "] AS " + prop.Name + "_" + colName
                            });
                        }
                        
                    }
                }
                else
                {
                    // Plain address properties must carry NCAddressColumns, or First throws. The
                    // columns come from the main table with prefixes and no alias.
                    var nc = (NCAddressColumns)prop.GetCustomAttributes(typeof(NCAddressColumns), true).First();
                    var pa = new PhysicalAddress();
                    var physicalPrefix = nc.PrefixPhysical;
                    // Every public property of PhysicalAddress adds one prefixed column, whatever
                    // the exact address type is. For example, prefix "Bill" and property City give
                    // [TableName].BillCity.
                    foreach (var pprop in pa.GetType().GetProperties())
                    {
                        colsAndFrom.Add(new SQLInfo
                        {
                            Property = prop.Name,
                            SQL = "[" + TableName + "]." + physicalPrefix + pprop.Name
                        });
                    }

                    // The three richer address types also add every AddressContact property under
                    // the contact prefix.
                    if (prop.PropertyType == typeof(Address) || prop.PropertyType == typeof(AddressContact) ||
                        prop.PropertyType == typeof(CustomerAddress))
                    {
                        var contactPrefix = nc.PrefixContact;
                        var pc = new AddressContact();
                        foreach (var pprop in pc.GetType().GetProperties())
                        {
                            colsAndFrom.Add(new SQLInfo
                            {
                                Property = prop.Name,
                                SQL = "[" + TableName + "]." + contactPrefix + pprop.Name
                            });
                        }
                    }

                    // Only CustomerAddress adds Website, and it uses the physical prefix.
                    if (prop.PropertyType == typeof(CustomerAddress))
                    {
                        colsAndFrom.Add(new SQLInfo
                        {
                            Property = prop.Name,
                            SQL = "[" + TableName + "]." + physicalPrefix + "Website"
                        });
                    }
                }
            }

            // Person properties map to main-table columns named exactly like Person's public
            // properties, with no prefix. Two Person properties on one entity would therefore
            // select the same columns twice.
            foreach (
                var prop in
                    dataColumnDefinitions.Where(a => a.PropertyType == typeof(Person)))
            {
                var pa = new Person();
                foreach (var pprop in pa.GetType().GetProperties())
                {
                    colsAndFrom.Add(new SQLInfo
                    {
                        Property = prop.Name,
                        SQL = "[" + TableName + "]." + pprop.Name
                    });
                }
            }

            //NCCalculated Field
            foreach (
                var prop in
                    dataColumnDefinitions.Where(j => j.GetCustomAttributes(typeof(NCCalculatedField), true).Length != 0)
                )
            {
                // The attribute's expression has its tokens replaced using AppSession, and the
                // result is aliased to the property name.
                var calc = (NCCalculatedField)prop.GetCustomAttributes(typeof(NCCalculatedField), true).First();
                colsAndFrom.Add(new SQLInfo
                {
                    Property = prop.Name,
                    SQL = DataServiceHelper.ReplaceTokensForCalculatedField(calc, AppSession) + " AS " + prop.Name
                });
            }

            // Both stay null unless a CustomFields property reaches the default pass. The
            // custom-field section near the end relies on that.
            List<EntityRef> joinedTables = null;
            CustomFieldDataService cfService = null;
            foreach (var prop in dataColumnDefinitions)
            {
                // Default pass, which must run after all the passes above: it handles only
                // properties that no earlier pass added an entry for.
                if (colsAndFrom.Count(s => s.Property == prop.Name) == 0)
                {
                    // ExternalRef always reads the same three fixed main-table columns.
                    if (prop.PropertyType == typeof(ExternalRef))
                    {
                        colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].ListID" });
                        colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].EditSequence" });
                        colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].SyncQB" });
                    }
                    else if (prop.PropertyType == typeof(DocExternalRef))
                    {
                        // Without NCDocExternalRefColumns, only an empty marker is added, so the
                        // property selects nothing.
                        var attributes = prop.GetCustomAttributes(typeof(NCDocExternalRefColumns), true);
                        if (attributes.Count() == 0)
                        {
                            //Don't know how to handle docrefs without attribute.
                            colsAndFrom.Add(new SQLInfo() { Property = prop.Name, SQL = "" });
                        }
                        else
                        {
                            // The id column is always added. The other columns are added only when
                            // the attribute names them.
                            var ncDEF = (NCDocExternalRefColumns)attributes.FirstOrDefault();
                            colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].[" + ncDEF.IdCol + "]" });
                            if (!string.IsNullOrEmpty(ncDEF.RefNoCol))
                            {
                                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].[" + ncDEF.RefNoCol + "]" });
                            }
                            if (!string.IsNullOrEmpty(ncDEF.SyncQBCol))
                            {
                                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].[" + ncDEF.SyncQBCol + "]" });
                            }
                            if (!string.IsNullOrEmpty(ncDEF.JETxnIdCol))
                            {
                                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].[" + ncDEF.JETxnIdCol + "]" });
                            }
                            if (!string.IsNullOrEmpty(ncDEF.EditSeqCol))
                            {
                                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].[" + ncDEF.EditSeqCol + "]" });
                            }
                            if (!string.IsNullOrEmpty(ncDEF.SyncDateTimeCol))
                            {
                                colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "].[" + ncDEF.SyncDateTimeCol + "]" });
                            }
                        }
                    }
                    else if (prop.Name == "CustomFields")
                    {
                        // The custom-field service shares this service's DB.
                        cfService = new CustomFieldDataService(AppSession);
                        cfService.DB = DB;
                        joinedTables = new List<EntityRef>();
                        colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = string.Empty });
                        // With no NCJoinedCustomFields, only the main table's custom fields are
                        // loaded. Otherwise each listed name is either "this" for the main table
                        // or the name of an NCJoinField property.
                        var jcf = prop.GetCustomAttributes(typeof(NCJoinedCustomFields), true);
                        if (jcf.Count() == 0)
                        {
                            joinedTables.Add(new EntityRef() { Name = TableName, Description = TableName });
                        }
                        else
                        {
                            var a = (NCJoinedCustomFields)jcf.First();
                            foreach (var jp in a.Properties)
                            {
                                if (jp == "this")
                                {
                                    joinedTables.Add(new EntityRef() { Name = TableName, Description = TableName });
                                }
                                else
                                {
                                    // Name holds the joined table's name, and Description holds
                                    // its alias, which is later passed as the qualifier for that
                                    // table's custom-field columns.
                                    var join = (NCJoinField)data.GetType().GetProperty(jp).GetCustomAttributes(typeof(NCJoinField), true).First();
                                    joinedTables.Add(new EntityRef() { Name = join.TableName, Description = join.TableAlias });
                                }
                            }
                        }
                        // The schema is cached on the instance. It is loaded only while the field
                        // is null, so later calls reuse the schema for the tables listed on the
                        // first call.
                        if (_custFieldSchema == null)
                        {
                            _custFieldSchema = cfService.LoadCustomFieldSchema(false, joinedTables.Select(g => g.Name).ToArray());
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(prop.Name))
                        {
                            colsAndFrom.Add(new SQLInfo { Property = prop.Name, SQL = "[" + TableName + "]." + prop.Name });
                        }
                    }
                }
            }


            //FINAL SQL CONSTRUCTION
            if (SqlParameters != null && SqlParameters.Count > 0)
            {
                // Parameter declarations, when there are any, come before the SELECT keyword.
                var pvar = BuildParameters();
                if (!string.IsNullOrEmpty(pvar))
                {
                    sql.AppendLine(pvar);
                }
            }

            sql.AppendLine(" SELECT ");
            var i = 0;
            // Marker entries are skipped. Only the first written expression lacks a leading comma,
            // so entries "[T].A", "" and "[T].B" produce "[T].A" then ",[T].B".
            foreach (var line in colsAndFrom.Where(t => t.SQL != string.Empty))
            {
                sql.AppendLine((i == 0 ? "" : ",") + line.SQL);
                i++;
            }

            //CUSTOM FIELDS
            if (joinedTables != null)
            {
                // One block of custom-field columns is appended per table collected above, in the
                // order they were added. cfService is set whenever joinedTables is.
                foreach (var jt in joinedTables)
                {
                    sql.AppendLine(cfService.BuildSQLFieldNamesNonUpdate(jt.Name, _custFieldSchema, false, jt.Description).ToString());
                }
            }


            // The text from BuildFromSQL closes the statement, after every column.
            sql.AppendLine(baseTablesSQL);

            return sql.ToString();
        }

        /// <summary>
        /// Delegates to DataServiceHelper. It is called only when SqlParameters has at least one
        /// item.
        /// </summary>
        private string BuildParameters()
        {
            return DataServiceHelper.BuildParameters(SqlParameters);
        }
    }
}
