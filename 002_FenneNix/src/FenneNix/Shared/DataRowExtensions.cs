/*
 * Reads a DataRow column by name and returns null, rather than throwing, when the table has no
 * such column.
 */
using System;
using System.Linq;
using System.Data;

namespace FenneNix
{
    public static class DataRowExtensions
    {
        public static object GetValue(this DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column))
            {
                return null;
            }

            return row[column];
        }
    }
}
