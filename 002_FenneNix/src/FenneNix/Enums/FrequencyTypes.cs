/*
 * Frequencies: None is 0, so Hourly and Daily implicitly take 1 and 2.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum FrequencyTypes
    {
        None = 0,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Hourly,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Daily,
    }
}
