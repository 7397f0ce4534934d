/*
 * Reads a row's cell using the index stored on the column descriptor.
 */
namespace FenneNix
{
    public partial class Validator<T> where T : new()
    {
        private string GetValue(CsvRow row, CsvColumn m)
        {
            return row[m.ColIndex];
        }

    }
}
