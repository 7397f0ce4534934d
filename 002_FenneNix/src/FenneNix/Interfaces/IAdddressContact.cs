/*
 * Contact details as six plain strings: two phones, a fax, an email and two contact names.
 */
namespace FenneNix
{
    public interface IAdddressContact
    {
        string Phone { get; set; }
        string AltPhone { get; set; }
        string Fax { get; set; }
        string Email { get; set; }
        string Contact { get; set; }
        string AltContact { get; set; }
    }
}
