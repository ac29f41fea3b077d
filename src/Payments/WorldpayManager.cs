/*
 * Declares WorldpayManager, a class with no members.
 */
namespace TorroZo.Core.Payments;

public class WorldpayManager
{
}
