/*
 * Mirrors the lead builder for Target objects through TargetManager. Create and update check only
 * the owner account and, for update, the Id, with no name check. Create marks the target
 * Incomplete with a UTC creation time. Delete sets the Deleted status and saves it through an
 * update.
 */
using TorroZo.Common.Marketing;
using TorroZo.Core.Marketing;

namespace TorroZo.Core.Entities.SystemEntityBuilders;

public class TargetSystemEntityBuilder: ISystemEntityBuilder
{
    public async Task<BaseEntity> CreateSystemEntityAsync(object data)
    {
        var targetToCreate = data as Target;
        BaseEntity baseEntity = null;
        // A null or non-Target input yields null > 0, which is false, so null is returned without
        // calling TargetManager.
        if (targetToCreate?.OwnerAccountId > 0)
        {
            targetToCreate.Status = EntityStatus.Incomplete;
            targetToCreate.CreatedOnUtc = DateTime.UtcNow;
            baseEntity = await TargetManager.CreateTargetAsync(targetToCreate);
        }

        return baseEntity;
    }

    public async Task<bool> DeleteSystemEntityAsync(long entityId)
    {
        var target = await TargetManager.GetTargetAsync(entityId);
        // Ignores a fetched record whose Id differs from the one requested.
        if (target != null && target.Id == entityId)
        {
            target.Status = EntityStatus.Deleted;
            target = await TargetManager.UpdateTargetAsync(target);
        }

        // A missing target, or an update that does not return Deleted, gives false.
        return target?.Status == EntityStatus.Deleted;
    }

    public async Task<BaseEntity> UpdateSystemEntityAsync(object data)
    {
        var targetToUpdate = data as Target;
        BaseEntity baseEntity = null;
        
        // Both Ids must be positive. Otherwise null is returned.
        if (targetToUpdate != null && targetToUpdate.Id > 0 && targetToUpdate.OwnerAccountId > 0)
        {
            baseEntity = await TargetManager.UpdateTargetAsync(targetToUpdate);
        }

        return baseEntity;
    }
}
