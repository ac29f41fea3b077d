/*
 * Approves or deactivates a promoter's product association; approval saves the association, then
 * imports the product into the promoter's catalogue, and reports success only when both steps
 * succeed.
 */
using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

public static class PromoterProductAssociationCommand
{
    /// <summary>Marks the association Approved and puts the product in the promoter's catalogue at the price group.</summary>
    public static async Task<bool> ApproveAsync(PromoterProductAssociation association, ProductSourcingImportParam param)
    {
        association.Status = EntityStatus.Approved;
        // A product id already on the association is kept; the param's id fills it only when it is
        // 0 or less.
        if (association.ProductId <= 0) association.ProductId = param.ProductId;
        var saved = association.Id > 0 ? await EntityStore.UpdateAsync(association) : await EntityStore.InsertAsync(association);
        return saved != null && await ProductSourcingCommand.ImportProductAsync(new ProductSourcingImportParam
            { AccountId = association.PromoterAccountId, ProductId = association.ProductId, PriceGroupId = param.PriceGroupId });
    }

    public static async Task<bool> DisapproveAsync(long productPromotingId) =>
        await EntityStore.ChangeAsync<PromoterProductAssociation>(productPromotingId, a => a.Status = EntityStatus.InActive) != null;
}
