/*
 * Reads and writes workflow transitions of stored workflow definitions. Both reads go through one
 * private lister, which fills each transition's ToStageExecutionTriggerType from its target stage,
 * so callers get that field along with the stored ones. The account-wide lookup first gathers the
 * ids of the account's active definitions whose scope matches, then keeps the active transitions
 * of those definitions that start at the given stage or, when none is given, at no stage.
 */
using TorroZo.Common.Workflows;

namespace TorroZo.Data.Workflows;

public static class WorkflowTransitionCommand
{
    private static async Task<WorkflowTransitionCollection> ListAsync(Func<WorkflowTransition, bool> where)
    {
        var result = (await EntityStore.ListAsync(where)).ToCollection<WorkflowTransition, WorkflowTransitionCollection>();
        // One stage read per transition; when the target stage is not found, the trigger type
        // falls back to its default value.
        foreach (var transition in result)
            transition.ToStageExecutionTriggerType =
                (await EntityStore.GetAsync<WorkflowDefinitionStage>(transition.TransitToStageId))?.ExecutionTriggerType ?? default;
        return result;
    }

    /// <summary>A definition's transitions; a null stage end is no filter.</summary>
    public static Task<WorkflowTransitionCollection> GetTransitionsAsync(long definitionId, long? fromStageId, long? toStageId,
        bool skipCache = false) =>
        ListAsync(t => t.WorkflowDefinitionId == definitionId && (fromStageId == null || t.TransitFromStageId == fromStageId)
                       && (toStageId == null || t.TransitToStageId == toStageId));

    /// <summary>
    /// An account's active transitions of active definitions whose scope (entity class, custom entity,
    /// site, channel; empty or 0 = any) admits the given one. A null from-stage gives the entry
    /// transitions of the trigger; a from-stage gives that stage's outgoing transitions (a null trigger is no filter).
    /// </summary>
    public static async Task<WorkflowTransitionCollection> GetTransitionsAsync(long accountId,
        WorkflowExecutionTriggerType? triggerType, long? transitFromStageId, string entityFullClassName, long customEntityId,
        long siteId, long salesChannelId, bool skipCache = false)
    {
        // In each scope field, an empty or 0 value on either side matches anything. For example, a
        // definition with SiteId 0 admits site 7, and a siteId of 0 admits a definition with
        // SiteId 7. The ids go into a set, so checking each transition is a hash lookup.
        var definitionIds = (await EntityStore.ListAsync<WorkflowDefinition>(d => d.AccountId == accountId && d.Status == EntityStatus.Active
                && (d.TargetSystemEntityFullClassName.IsNullOrEmpty() || entityFullClassName.IsNullOrEmpty() || d.TargetSystemEntityFullClassName == entityFullClassName)
                && (d.TargetCustomEntityId <= 0 || customEntityId <= 0 || d.TargetCustomEntityId == customEntityId)
                && (d.SiteId <= 0 || siteId <= 0 || d.SiteId == siteId)
                && (d.SalesChannelId <= 0 || salesChannelId <= 0 || d.SalesChannelId == salesChannelId)))
            .Select(d => d.Id).ToHashSet();
        // A transition whose TransitFromStageId is 0 or less counts as an entry transition, and
        // these are chosen only when transitFromStageId is null.
        return await ListAsync(t => definitionIds.Contains(t.WorkflowDefinitionId) && t.Status == EntityStatus.Active
                                    && (transitFromStageId == null ? t.TransitFromStageId <= 0 : t.TransitFromStageId == transitFromStageId)
                                    && (triggerType == null || t.ExecutionTriggerType == triggerType));
    }

    public static Task<WorkflowTransition> CreateNewTransitionAsync(WorkflowTransition transition) =>
        EntityStore.InsertAsync(WorkflowDefinitionCommand.Activate(transition));
    public static Task<WorkflowTransition> UpdateTransitionAsync(WorkflowTransition transition) => EntityStore.UpdateAsync(transition);
    public static Task<bool> DeleteTransitionAsync(long id) => EntityStore.DeleteAsync<WorkflowTransition>(id);
}
