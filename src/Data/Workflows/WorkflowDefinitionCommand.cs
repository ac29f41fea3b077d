/*
 * Creates, updates, reads, deletes and pages workflow definitions in EntityStore. Activate, shared
 * with the stage commands, gives new entities an Active status when none was set.
 */
using TorroZo.Common.Workflows;

namespace TorroZo.Data.Workflows;

public static class WorkflowDefinitionCommand
{
    /// <summary>
    /// Only Undefined is replaced; for example, an entity created with status Deleted stays
    /// Deleted.
    /// </summary>
    internal static T Activate<T>(T entity) where T : BaseEntity
    {
        if (entity.Status == EntityStatus.Undefined) entity.Status = EntityStatus.Active;
        return entity;
    }

    public static Task<WorkflowDefinition> CreateDefinitionAsync(WorkflowDefinition definition) => EntityStore.InsertAsync(Activate(definition));
    public static Task<WorkflowDefinition> UpdateDefinitionAsync(WorkflowDefinition definition) => EntityStore.UpdateAsync(definition);
    public static Task<WorkflowDefinition> GetDefinitionAsync(long id, bool skipCache = false) => EntityStore.GetAsync<WorkflowDefinition>(id);
    public static Task<bool> DeleteWorkflowDefinitionAsync(long id) => EntityStore.DeleteAsync<WorkflowDefinition>(id);

    /// <summary>
    /// A null status lists all definitions of the account, and only definitions with that exact
    /// account id are listed.
    /// </summary>
    public static async Task<WorkflowDefinitionCollection> GetDefinitionsAsync(int pageIndex, int pageSize, long accountId,
        EntityStatus? status, bool skipCache = false) =>
        (await EntityStore.ListAsync<WorkflowDefinition>(d => d.AccountId == accountId && (status == null || d.Status == status)))
        .Page<WorkflowDefinition, WorkflowDefinitionCollection>(pageIndex, pageSize);
}
