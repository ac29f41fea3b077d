/*
 * Validates untyped input as a Lead and hands persistence to LeadManager. Create marks the lead
 * Incomplete and stamps the UTC creation time. Delete is a soft delete done through an update.
 * Input that is not a Lead or fails the checks gets null from create and update, and LeadManager
 * is not called.
 */
using TorroZo.Common.Marketing;
using TorroZo.Core.Marketing;

namespace TorroZo.Core.Entities.SystemEntityBuilders;

public class LeadSystemEntityBuilder : ISystemEntityBuilder
{
    public async Task<BaseEntity> CreateSystemEntityAsync(object data)
    {
        var leadToCreate = data as Lead;
        BaseEntity baseEntity = null;
        // A null or non-Lead input makes the lifted comparison null > 0 false, so the block is
        // skipped.
        if (leadToCreate?.OwnerAccountId > 0 && leadToCreate.FirstName.IsNotNullOrEmpty())
        {
            leadToCreate.Status = EntityStatus.Incomplete;
            leadToCreate.CreatedOnUtc = DateTime.UtcNow;
            baseEntity = await LeadManager.CreateLeadAsync(leadToCreate);
        }

        return baseEntity;
    }

    public async Task<bool> DeleteSystemEntityAsync(long entityId)
    {
        var lead = await LeadManager.GetLeadAsync(entityId);
        // The Id check rejects a returned record that is not the one requested.
        if (lead != null && lead.Id == entityId)
        {
            lead.Status = EntityStatus.Deleted;
            lead = await LeadManager.UpdateLeadAsync(lead);
        }

        // Reports the status of the record returned by the update, so an unknown id gives false.
        return lead?.Status == EntityStatus.Deleted;
    }

    public async Task<BaseEntity> UpdateSystemEntityAsync(object data)
    {
        var leadToUpdate = data as Lead;
        BaseEntity baseEntity = null;
        
        // Id must be positive because update applies only to an existing record.
        if (leadToUpdate != null && leadToUpdate.Id > 0 && leadToUpdate.OwnerAccountId > 0 &&
            leadToUpdate.FirstName.IsNotNullOrEmpty())
        {
            baseEntity = await LeadManager.UpdateLeadAsync(leadToUpdate);
        }

        return baseEntity;
    }
}
