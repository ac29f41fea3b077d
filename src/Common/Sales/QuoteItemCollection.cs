/*
 * Typed list of quote items, with no members of its own.
 */
namespace TorroZo.Common.Sales;

public class QuoteItemCollection : BaseEntityCollection<QuoteItem>
{
}
