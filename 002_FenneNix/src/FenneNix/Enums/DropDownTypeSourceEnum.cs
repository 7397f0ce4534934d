/*
 * Drop-down source kinds, numbered from 1, so a default 0 names no member.
 */
namespace FenneNix
{
    public enum DropDownTypeSourceEnum
    {
        none = 1,
        dynamic = 2,
        system = 3,
        customfield = 4,
    }
}
