/*
 * Role kinds: CompanyUser and CustomerContact reuse their RecordTypeEnum values, and Anonymous is
 * set to 0.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public enum RoleTypeEnum
	{
		Anonymous = 0,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		CompanyUser = RecordTypeEnum.User,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		CustomerContact = RecordTypeEnum.Contact,
	}
}
