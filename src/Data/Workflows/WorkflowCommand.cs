/*
 * Stores workflows. Creation first loads the workflow's definition so its defaults can be copied
 * in, then inserts; updates write the workflow as given.
 */
using TorroZo.Common.Workflows;

namespace TorroZo.Data.Workflows;

public static class WorkflowCommand
{
    /// <summary>Stores a new workflow, taking the scope its creator leaves unset from its definition.</summary>
    public static async Task<Workflow> CreateNewWorkflowAsync(Workflow workflow)
    {
        var definition = await EntityStore.GetAsync<WorkflowDefinition>(workflow.WorkflowDefinitionId);
        // A missing definition leaves the workflow as given. An empty class name or a non-positive
        // id counts as unset, so a workflow with SiteId 0 and a definition with SiteId 5 is stored
        // with SiteId 5.
        if (definition != null)
        {
            if (workflow.TargetSystemEntityFullClassName.IsNullOrEmpty()) workflow.TargetSystemEntityFullClassName = definition.TargetSystemEntityFullClassName;
            if (workflow.TargetCustomEntityId <= 0) workflow.TargetCustomEntityId = definition.TargetCustomEntityId;
            if (workflow.SiteId <= 0) workflow.SiteId = definition.SiteId;
            if (workflow.SalesChannelId <= 0) workflow.SalesChannelId = definition.SalesChannelId;
        }

        return await EntityStore.InsertAsync(workflow);
    }

    public static Task<Workflow> UpdateWorkflowAsync(Workflow workflow) => EntityStore.UpdateAsync(workflow);
}
