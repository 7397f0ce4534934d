using System.Data.SqlClient;
using System.Reflection;

namespace FenneNix
{
    /// <summary>
    /// Readers of the composite values that DataServiceAttributes writes column by column:
    /// an address (physical part under PrefixPhysical, contact part under PrefixContact) and a person.
    /// </summary>
    public static partial class DBFunc
    {
        public static Address DBAddressValue(SqlDataReader dr, NCAddressColumns cols)
        {
            Address val = new Address();
            ReadColumns(dr, typeof(PhysicalAddress), cols.PrefixPhysical, val);
            if (!cols.ExcludeContact)
            {
                ReadColumns(dr, typeof(AddressContact), cols.PrefixContact, val);
            }
            return val;
        }

        public static PhysicalAddress DBDBPhysicalAddressValue(SqlDataReader dr, NCAddressColumns cols)
        {
            PhysicalAddress val = new PhysicalAddress();
            ReadColumns(dr, typeof(PhysicalAddress), cols.PrefixPhysical, val);
            return val;
        }

        public static Person DBPersonValue(SqlDataReader dr)
        {
            Person val = new Person();
            ReadColumns(dr, typeof(Person), "", val);
            return val;
        }

        // every string property of shape is read from the column prefix + property name, where the reader has that column
        private static void ReadColumns(SqlDataReader dr, System.Type shape, string prefix, object target)
        {
            foreach (PropertyInfo pi in shape.GetProperties())
            {
                PropertyInfo tp = target.GetType().GetProperty(pi.Name);
                if (pi.PropertyType != typeof(string) || tp == null || !tp.CanWrite) { continue; }
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    if (string.Equals(dr.GetName(i), (prefix ?? "") + pi.Name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        tp.SetValue(target, dr.IsDBNull(i) ? "" : dr.GetValue(i).ToString(), null);
                        break;
                    }
                }
            }
        }
    }
}
