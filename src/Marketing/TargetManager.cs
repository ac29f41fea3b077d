/*
 * Passes target reads, writes, deletions, photo updates, user assignment and lead conversion
 * straight to TargetCommand. Only UpdateTargetAsync checks its input, returning null when the
 * target has no positive Id.
 */
using TorroZo.Common.Marketing;
using TorroZo.Data.Marketing;
using System.Threading.Tasks;

namespace TorroZo.Core.Marketing;

public static class TargetManager
{
    public static async Task<Target> GetTargetAsync(long targetId)
    {
        return await TargetCommand.GetTargetAsync(targetId);
    }

    public static async Task<Target> CreateTargetAsync(Target target)
    {
        return await TargetCommand.CreateTargetAsync(target);
    }

    public static async Task<Target> UpdateTargetAsync(Target target)
    {
        // An unsaved target (Id 0 or less) is not sent to the store, and the method returns null
        // instead.
        if (target.Id > 0)
        {
            return await TargetCommand.UpdateTargetAsync(target);
        }

        return await Task.FromResult<Target>(null);
    }

    public static async Task<bool> DeleteTargetAsync(long targetId)
        => await TargetCommand.DeleteTargetAsync(targetId);

    public static async Task<int> DeleteTargetsAsync(long ownerAccountId, long[] targetIds)
        => await TargetCommand.DeleteTargetsAsync(ownerAccountId, targetIds);

    public static async Task<TargetCollection> GetTargetsAsync(TargetQuery query)
        => await TargetCommand.GetTargetsAsync(query);

    public static async Task<bool> UpdateTargetPhotoAsync(long targetId, long photoFileItemId)
        => await TargetCommand.UpdateTargetPhotoAsync(targetId, photoFileItemId);

    /// <summary>
    /// Returns the count reported by TargetCommand for assigning these target ids to userId within
    /// the owner account.
    /// </summary>
    public static async Task<int> AssignedToUser(long ownerAccountId, long userId, long[] targetIds)
        => await TargetCommand.AssignedToUser(ownerAccountId, userId, targetIds);

    /// <summary>
    /// createOpportunity is passed on as given and defaults to false.
    /// </summary>
    public static async Task<int> ConvertLead(long[] ids, Lead model, bool createOpportunity = false)
        => await TargetCommand.ConvertLead(ids, model, createOpportunity);
}
