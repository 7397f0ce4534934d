/*
 * Three names over two values: DocFillLotOrSerialOrFillBin implicitly equals LineItems, both 1.
 */
namespace FenneNix
{
    public enum ListLayourEditorEnums
    {
        None = 0,
        DocFillLotOrSerialOrFillBin,
        LineItems = 1
    }
}
