/*
 * Looks up a property name in a list of CSVColumnMap entries to get a column name, then finds that
 * name among the header columns read from the CSV's first row, which gives the cell index. The two
 * Check methods report whether that lookup succeeds for a given row or for the mapping as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
	internal class CSVHelper
	{
		
		/// <summary>
		/// With csvcolumns null, only the map entry must exist. Otherwise the cell must parse as a
		/// positive int: "12" passes, while "0", "-3" or "abc" fail. A row shorter than the header
		/// throws from the List indexer.
		/// </summary>
		internal static Boolean CheckIfIdIsMapped(CsvRow csvrow, List<CSVColumnMap> csvcolumnmaps, List<CsvColumn> csvcolumns, String IdProp = "Id")
		{
			var map = GetCSVColumnMap(csvcolumnmaps, IdProp);

			if (map == null)
			{
				return false;
			}
			
			if (csvcolumns != null)
			{
				var column = GetCSVColumn(csvcolumns, map.ColumnName);
				if (column == null)
				{
					return false;
				}

				int Id;
				if (!int.TryParse(csvrow[column.ColIndex], out Id))
				{
					return false;
				}

				if (Id <= 0)
				{
					return false;
				}
			}

			return true;
		}	

		internal static Boolean CheckIfPropertyIsIsMapped(List<CSVColumnMap> csvcolumnmaps, List<CsvColumn> csvcolumns, string propertyName)
		{
			var map = GetCSVColumnMap(csvcolumnmaps, propertyName);

			if (map == null)
			{
				return false;
			}

			if (csvcolumns != null)
			{
				var column = GetCSVColumn(csvcolumns, map.ColumnName);
				if (column == null)
				{
					return false;
				}	 			
			}

			return true;
		}

		/// <summary>
		/// Matching is exact and case-sensitive; if a property is mapped twice, the first entry
		/// wins.
		/// </summary>
		internal static CSVColumnMap GetCSVColumnMap(List<CSVColumnMap> columns, String key)
		{
			var result = columns.Where(c => c.PropertyName == key);
			if (result.Count() == 0)
			{
				return null;
			}
			else
			{
				return result.FirstOrDefault();
			}
		}

		internal static CsvColumn GetCSVColumn(List<CsvColumn> mapping, String colName)
		{
			var result = mapping.Where(c => c.ColName == colName);

			if (result.Count() == 0)
			{
				return null;
			}
			else
			{
				return result.First();
			}

		}
	}
}
