/*
 * Returns one page of a stage's workflow tasks, optionally filtered by status and task type, from
 * WorkflowDefinitionTaskCommand; a non-positive stage id returns an empty collection without
 * querying.
 */
using System.Threading.Tasks;
using TorroZo.Common.Workflows;
using TorroZo.Data.Workflows;

namespace TorroZo.Core.Workflows;

public class WorkflowDefinitionTaskManager
{
    public static Task<WorkflowTaskCollection> GetDefinitionTasksAsync(int pageIndex, int pageSize,
        long stageId, EntityStatus? entityStatus = null, WorkflowTaskType? taskType = null)
    {
        if (stageId <= 0)
        {
            return Task.FromResult(new WorkflowTaskCollection());
        }

        return WorkflowDefinitionTaskCommand.GetDefinitionTasksAsync(pageIndex, pageSize, stageId, entityStatus,
            taskType, false);
    }
}
