using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FenneNix
{
	public class CsvRows : List<CsvRow>
	{
		public List<CsvColumn> Columns { get; set; }
	}

	public class CsvRow : List<string>
	{
		public string LineText { get; set; }
		public int RowIndex { get; set; }
	}

	public class CsvColumn
	{
		public int ColIndex { get; set; }
		public string ColName { get; set; }
	}
    /// <summary>
    /// Reads one line per row, so a quoted field cannot span lines. The first row read becomes the
    /// header and fills Columns.
    /// </summary>
    public class CsvFileReader : StreamReader
	{
		private int _rowIndex = 0;
		private List<CsvColumn> _cols = new List<CsvColumn>();

		public  CsvFileReader(Stream stream)
			: base(stream)
		{
		}


		public CsvFileReader(string filename)
			: base(filename)
		{
		}

		public List<CsvColumn> Columns
		{
			get { return _cols; }
		}

		private static bool IsIndexOutOfRange(CsvRow array, int index)
		{
			try
			{
				var obj = array[index];

				return false;
			}
			catch
			{
				return true;
			}
		}
		public int RowIndex { get { return this._rowIndex; } }

		/// <summary>
		/// Reuses the row's slots and trims the extras. Returns false at end of stream and also on
		/// an empty line, so a blank line ends reading. RowIndex advances only for rows that are
		/// returned.
		/// </summary>
		public bool ReadRow(CsvRow row)
		{

			row.LineText = ReadLine();

			if (String.IsNullOrEmpty(row.LineText))
				return false;

			int pos = 0;
			int rows = 0;
			int colIndex = 0;

			while (pos < row.LineText.Length)
			{
				string value;

				// Special handling for quoted field
				if (row.LineText[pos] == '"')
				{
					// Skip initial quote
					pos++;

					// Parse quoted value
					int start = pos;
					while (pos < row.LineText.Length)
					{
						// Test for quote character
						if (row.LineText[pos] == '"')
						{
							// Found one
							pos++;

							// If two quotes together, keep one
							// Otherwise, indicates end of value
							if (pos >= row.LineText.Length || row.LineText[pos] != '"')
							{
								// Step back onto the closing quote so Substring leaves it out. An
								// unclosed quote takes the rest of the line.
								pos--;
								break;
							}
						}
						pos++;
					}
					value = row.LineText.Substring(start, pos - start);
					value = value.Replace("\"\"", "\"");
				}
				else
				{
					// Parse unquoted value
					int start = pos;
					while (pos < row.LineText.Length &&
							   row.LineText[pos] != ',')
						pos++;

					value = row.LineText.Substring(start, pos - start);
				}

				if (this._rowIndex == 0)
				{
					this._cols.Add(new CsvColumn() { ColIndex = colIndex, ColName = value });
					colIndex++;
				}

				// Add field to list
				if (rows < row.Count)
					row[rows] = value;
				else
					row.Add(value);
				rows++;

				// Eat up to and including next comma
				while (pos < row.LineText.Length &&
						   row.LineText[pos] != ',')
					pos++;
				if (pos < row.LineText.Length)
					pos++;


			}
			// Delete any unused items
			while (row.Count > rows)
			{
				row.RemoveAt(rows);
			}


			// Return true if any columns read
			row.RowIndex = this._rowIndex;
			this._rowIndex++;

			return (row.Count > 0);
		}
	}
}
