/*
 * Inline edit directives, none at 0; exclude and overrideattributes implicitly take 1 and 2.
 */
namespace FenneNix
{
    public enum InlineEditDirectiveEnum
    {
        none = 0,
        exclude,
        overrideattributes
    }
}
