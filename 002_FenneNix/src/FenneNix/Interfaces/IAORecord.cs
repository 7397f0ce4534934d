/*
 * Contract for records identified by an int Id that can be read and written.
 */
namespace FenneNix
{
    public interface IAORecord
    {
        int Id { get; set; }
    }
}
