/*
 * Reads the tasks of one workflow definition stage from EntityStore, filtered by an optional
 * status and task type. The whole filtered list is loaded before Page picks the requested slice.
 */
using TorroZo.Common.Workflows;

namespace TorroZo.Data.Workflows;

public static class WorkflowDefinitionTaskCommand
{
    /// <summary>A stage's tasks; null filters match all, a pageSize of 0 gives all.</summary>
    public static async Task<WorkflowTaskCollection> GetDefinitionTasksAsync(int pageIndex, int pageSize, long stageId,
        EntityStatus? status, WorkflowTaskType? taskType, bool skipCache = false) =>
        (await EntityStore.ListAsync<WorkflowTask>(t => t.WorkflowDefinitionStageId == stageId
                                                        && (status == null || t.Status == status)
                                                        && (taskType == null || t.TaskType == taskType)))
        .Page<WorkflowTask, WorkflowTaskCollection>(pageIndex, pageSize);
}
