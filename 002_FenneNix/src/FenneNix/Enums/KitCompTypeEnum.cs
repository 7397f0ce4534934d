/*
 * Kit component kinds valued 1 to 6. The first three carry both EnumMember and Display attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FenneNix
{
    public enum KitCompTypeEnum
    {
        [EnumMember]
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Fixed = 1,

        [EnumMember]
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Variable = 2,

        [EnumMember]
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        YesNo = 3,
        /// <summary>
        /// Choice, Inventory and Rule carry neither attribute.
        /// </summary>
        Choice = 4,
        Inventory = 5,
        Rule = 6
    }
}
