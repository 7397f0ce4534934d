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
        YesNo = 3
    }
}
