/*
 * Links a promoter account to a product for one sales channel type.
 */
namespace TorroZo.Common.Products;

public class PromoterProductAssociation : BaseEntity
{
    public long PromoterAccountId { get; set; }
    public long ProductId { get; set; }
    public TorroZo.Common.Sales.SalesChannelType SalesChannelType { get; set; }
}
