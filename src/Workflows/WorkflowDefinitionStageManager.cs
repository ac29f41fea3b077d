/*
 * Checks workflow stage arguments and forwards valid calls to WorkflowDefinitionStageCommand; a
 * non-positive id or missing field yields an empty collection, null or false instead of a
 * data-layer call.
 */
using System.Threading.Tasks;
using TorroZo.Common.Workflows;
using TorroZo.Data.Workflows;

namespace TorroZo.Core.Workflows;

public class WorkflowDefinitionStageManager
{
    public static async Task<WorkflowDefinitionStageCollection> GetWorkflowStagesAsync(long workflowId)
    {
        if (workflowId <= 0)
        {
            return new WorkflowDefinitionStageCollection();
        }

        return await WorkflowDefinitionStageCommand.GetWorkflowStagesAsync(workflowId, false);
    }

    public static Task<WorkflowDefinitionStage> CreateWorkflowStageAsync(WorkflowDefinitionStage stage)
    {
        // A new stage must name a positive WorkflowDefinitionId and have a non-empty Name; a null
        // stage fails the first test through the null-conditional.
        if (stage?.WorkflowDefinitionId > 0 && StringExtensions.IsNotNullOrEmpty(stage.Name))
        {
            return WorkflowDefinitionStageCommand.CreateWorkflowStageAsync(stage);
        }

        return Task.FromResult((WorkflowDefinitionStage)null);
    }

    public static Task<WorkflowDefinitionStage> UpdateWorkflowStageAsync(WorkflowDefinitionStage stage)
    {
        // Updates repeat the creation checks and also need the stage's own Id, so an unsaved stage
        // cannot be updated.
        if (stage != null && stage.Id > 0 &&
            stage.WorkflowDefinitionId > 0 &&
            StringExtensions.IsNotNullOrEmpty(stage.Name))
        {
            return WorkflowDefinitionStageCommand.UpdateWorkflowStageAsync(stage);
        }

        return Task.FromResult((WorkflowDefinitionStage)null);
    }

    public static Task<WorkflowDefinitionStage> GetWorkflowStageAsync(long stageId)
    {
        if (stageId <= 0)
        {
            return Task.FromResult((WorkflowDefinitionStage)null);
        }

        return WorkflowDefinitionStageCommand.GetWorkflowStageAsync(stageId, false);
    }

    public static Task<bool> DeleteWorkflowStageAsync(long stageId)
    {
        if (stageId <= 0)
        {
            return Task.FromResult(false);
        }

        return WorkflowDefinitionStageCommand.DeleteWorkflowStageAsync(stageId);
    }
}
