using TorroZo.Common.Users;

namespace TorroZo.Core.Users;

public class TorroZoRoleManager
{
	/// <summary>
	/// Each call returns a new list, so callers may modify it.
	/// </summary>
	public static Task<IList<string>> GetRolesForUserAsync(long userId)
	{
		return Task.FromResult<IList<string>>(new List<string>());
	}
}
