/*
 * A minimal id and title pair with lower-case property names.
 */
namespace FenneNix
{
    public class Invitee
    {
        public int id { get; set; }
        public string title { get; set; }
    }
}
