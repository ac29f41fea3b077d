/*
 * Approves or disapproves a promoter's product association; approval first picks a price group
 * from the account's sales channels.
 */
using TorroZo.Common.Products;
using TorroZo.Common.Sales;
using TorroZo.Core.Sales;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products;

public class ProductPromotingManger
{
    public static async Task<bool> ApproveAsync(PromoterProductAssociation association,
        ProductSourcingImportParam para)
    {
        var channels = await SalesChannelManager.GetSalesChannelsAsync(new SalesChannelSearchFilter
        {
            AccountId = para.AccountId,
            Status = EntityStatus.Active,
            ChannelTypes = [association.SalesChannelType]
        });
        if (channels.Count <= 0)
            return false;
        // Takes the first active channel of the association's channel type and writes its default
        // price group into the caller's param, which the approve command then receives.
        para.PriceGroupId = channels[0].DefaultPriceGroupId;
        return await PromoterProductAssociationCommand.ApproveAsync(association, para);
    }

    public static async Task<bool> DisapproveAsync(long productPromotingId)
    {
        return await PromoterProductAssociationCommand.DisapproveAsync(productPromotingId);
    }
}
