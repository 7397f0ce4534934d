/*
 * Lists contract item kinds; Users, at 1, is the only member.
 */
namespace FenneNix.Master
{
	public enum ContractItemEnum
	{
		Users = 1
	}
}
