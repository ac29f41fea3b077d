/*
 * Declares an empty public class with no members in this namespace.
 */
namespace TorroZo.Core.Users;

public class UserLoginManager
{
}
