/*
 * A collection of sales channels; it adds no members to its base.
 */
namespace TorroZo.Common.Sales;

public class SalesChannelCollection : BaseEntityCollection<SalesChannel>;
