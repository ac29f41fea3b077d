/*
 * Declares FinanceBalanceManager, an empty class with no members.
 */
using OeCore.Caching;
using OeCore.Presets;
using TorroZo.Common.Finance;
using TorroZo.Data.Finance;

namespace TorroZo.Core.Finance;

public class FinanceBalanceManager
{
}
