/*
 * Lists, reads, creates, updates and deletes the stages of workflow definitions in EntityStore. A
 * new stage goes through WorkflowDefinitionCommand.Activate, so one with Undefined status is
 * stored as Active.
 */
using TorroZo.Common.Workflows;

namespace TorroZo.Data.Workflows;

public static class WorkflowDefinitionStageCommand
{
    /// <summary>The stages of a workflow definition.</summary>
    public static async Task<WorkflowDefinitionStageCollection> GetWorkflowStagesAsync(long definitionId, bool skipCache = false) =>
        (await EntityStore.ListAsync<WorkflowDefinitionStage>(s => s.WorkflowDefinitionId == definitionId))
        .ToCollection<WorkflowDefinitionStage, WorkflowDefinitionStageCollection>();

    public static Task<WorkflowDefinitionStage> GetWorkflowStageAsync(long id, bool skipCache = false) => EntityStore.GetAsync<WorkflowDefinitionStage>(id);
    /// <summary>
    /// Activate changes the given stage object itself before the insert.
    /// </summary>
    public static Task<WorkflowDefinitionStage> CreateWorkflowStageAsync(WorkflowDefinitionStage stage) =>
        EntityStore.InsertAsync(WorkflowDefinitionCommand.Activate(stage));
    public static Task<WorkflowDefinitionStage> UpdateWorkflowStageAsync(WorkflowDefinitionStage stage) => EntityStore.UpdateAsync(stage);
    public static Task<bool> DeleteWorkflowStageAsync(long id) => EntityStore.DeleteAsync<WorkflowDefinitionStage>(id);
}
