/*
 * A person's name, split into salutation, first, middle and last parts.
 */
namespace FenneNix
{
    public interface IPerson
    {
        string Salutation { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
    }
}
