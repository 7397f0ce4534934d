/*
 * Simple data shapes for a two-level tree: a group with an Id, Title and child users, where each
 * child has a lowercase id and title.
 */
using System.Dynamic;
using System.Web;
using FenneNix;

namespace ELVODEX
{
    public class AssignedUserGroup
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public AssignedUser[] Children { get; set; }
    }

    public class AssignedUser
    {
        public int id { get; set; }
        public string title { get; set; }
    }
}
