/*
 * Returns a user's role names by forwarding the user id unchanged to AccountCustomRoleCommand.
 */
using TorroZo.Common.Users;
using TorroZo.Data.Accounts;

namespace TorroZo.Core.Users;

public class TorroZoRoleManager
{
	public static Task<IList<string>> GetRolesForUserAsync(long userId)
	{
		return AccountCustomRoleCommand.GetRolesForUserAsync(userId);
	}
}
