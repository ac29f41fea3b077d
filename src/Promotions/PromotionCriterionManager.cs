/*
 * Passes promotion criterion queries and changes straight to PromotionCriterionCommand with no
 * checks of its own. GetPromotionCriteriaByAccountAsync is the read PromotionManager uses to list
 * an account's criteria before qualifying them.
 */
using TorroZo.Common.Promotions;
using TorroZo.Data.Promotions;

namespace TorroZo.Core.Promotions;

public class PromotionCriterionManager
{
    public static Task<PromotionCriterionCollection> GetPromotionCriteriaAsync(PromotionCriterionFilter filter)
    {
        return PromotionCriterionCommand.GetPromotionCriteriaAsync(filter);
    }

    public static Task<PromotionCriterion> GetPromotionCriterionAsync(long criterionId)
    {
        return PromotionCriterionCommand.GetPromotionCriterionAsync(criterionId);
    }

    public static Task<PromotionCriterion> CreatePromotionCriterion(PromotionCriterion criterion)
    {
        return PromotionCriterionCommand.CreatePromotionCriterion(criterion);
    }

    public static Task<PromotionCriterion> UpdatePromotionCriterion(PromotionCriterion criterion)
    {
        return PromotionCriterionCommand.UpdatePromotionCriterion(criterion);
    }

    public static async Task<bool> DeletePromotionCriterionAsync(long id)
    {
        return await PromotionCriterionCommand.DeletePromotionCriterionAsync(id);
    }

    /// <summary>
    /// skipCache is forwarded unchanged; PromotionManager.UpdatePromotion calls the command version
    /// with true after each update.
    /// </summary>
    public static async Task<PromotionCriterionCollection> GetPromotionCriteriaByAccountAsync(long accountId,
        bool skipCache = false)
    {
        return
            await
                PromotionCriterionCommand.GetPromotionCriteriaByAccountAsync(accountId,
                    skipCache);
    }
}
