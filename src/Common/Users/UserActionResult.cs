/*
 * Carries the outcome of a user operation. The constructor sets Result, and the user, contact and
 * customer records can be attached afterwards.
 */
using TorroZo.Common.Customers;

namespace TorroZo.Common.Users;

public class UserActionResult
{
    public UserActionResult(UserActionResultDescriber result) => Result = result;
    public UserActionResultDescriber Result { get; set; }
    public long UserId { get; set; }
    public TorroZoUser User { get; set; }
    public Contact Contact { get; set; }
    public Customer Customer { get; set; }
}
