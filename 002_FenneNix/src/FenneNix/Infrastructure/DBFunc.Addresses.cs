using System.Data.SqlClient;
using System.Reflection;

namespace FenneNix
{
    public static partial class DBFunc
    {
        /// <summary>Sets the string properties of obj declared by type from the columns prefix + property name.</summary>
        private static void ReadStrings(SqlDataReader dr, object obj, System.Type declaringType, string prefix)
        {
            foreach (PropertyInfo p in declaringType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if (p.PropertyType == typeof(string) && p.CanWrite)
                    p.SetValue(obj, DBStringValue(dr, (prefix ?? string.Empty) + p.Name, ""), null);
        }

        /// <summary>A street address from the columns PrefixPhysical + Addr1 … Country.</summary>
        public static PhysicalAddress DBDBPhysicalAddressValue(SqlDataReader dr, NCAddressColumns cols)
        {
            var a = new PhysicalAddress();
            ReadStrings(dr, a, typeof(PhysicalAddress), cols.PrefixPhysical);
            return a;
        }

        /// <summary>An address with its contact: the street from PrefixPhysical + Addr1 …, unless excluded; phone, e-mail and contact names from PrefixContact + Phone …, unless excluded.</summary>
        public static Address DBAddressValue(SqlDataReader dr, NCAddressColumns cols)
        {
            var a = new Address();
            if (!cols.ExcludePhysical)
                ReadStrings(dr, a, typeof(PhysicalAddress), cols.PrefixPhysical);
            if (!cols.ExcludeContact)
                ReadStrings(dr, a, typeof(Address), cols.PrefixContact);
            return a;
        }

        /// <summary>A person's name from the columns Salutation, FirstName, MiddleName, LastName.</summary>
        public static Person DBPersonValue(SqlDataReader dr)
        {
            var p = new Person();
            ReadStrings(dr, p, typeof(Person), null);
            return p;
        }
    }
}
