/*
 * A collection of sales channel categories; it adds no members to its base.
 */
namespace TorroZo.Common.Sales;

public class SalesChannelCategoryCollection : BaseEntityCollection<SalesChannelCategory>;
