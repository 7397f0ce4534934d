/*
 * Replacement is 1 and UpSell implicitly 2, so a default 0 names no member.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
        public enum ItemRelationTypeEnum
    {
        Replacement = 1, 
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        UpSell,
    }
}
