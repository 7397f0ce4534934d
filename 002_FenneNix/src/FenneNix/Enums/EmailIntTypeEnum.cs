/*
 * Email integration choices, with None at 0, so an unset value reads as none.
 */
namespace FenneNix
{
    public enum EmailIntTypeEnum
    {
        None = 0,
        Outlook365 = 1,
        Gmail = 2
    }
}
