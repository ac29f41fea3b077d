/*
 * These tests create workflow definitions, stages, tasks and transitions through their managers.
 * Each manager returns null when a required field is missing. Definitions are paged per account
 * with a total count and filtered by status. Stages and tasks are listed per definition and stage,
 * and tasks can be filtered by type. Transitions are looked up either by account, with trigger,
 * stage and site filters, or by definition and stage.
 */
using TorroZo.Common.Workflows;
using TorroZo.Core.Workflows;
using TorroZo.Data;

namespace TorroZo.Core.Tests.WorkflowTests;

public class WorkflowDefinitionTests
{
    [Fact]
    public async Task DefinitionsArePagedPerAccountAndFilteredByStatus()
    {
        var accountId = TestHost.NewId();
        // "a" is created without a status, yet the Active filter below finds it.
        var first = await WorkflowDefinitionManager.CreateDefinitionAsync(new WorkflowDefinition { AccountId = accountId, Name = "a" });
        await WorkflowDefinitionManager.CreateDefinitionAsync(new WorkflowDefinition { AccountId = accountId, Name = "b", Status = EntityStatus.InActive });
        // A definition with neither account nor name is rejected with null.
        Assert.Null(await WorkflowDefinitionManager.CreateDefinitionAsync(new WorkflowDefinition()));
        // Pages are zero-based: page 1 of size 1 holds only the second of the two definitions.
        var page = await WorkflowDefinitionManager.GetDefinitionsAsync(1, 1, accountId);
        Assert.Equal("b", Assert.Single(page).Name);
        // TotalRecordsCount counts every matching definition, not just the page returned.
        Assert.Equal(2, page.TotalRecordsCount);
        // The status filter leaves out "b", which is InActive.
        Assert.Equal("a", Assert.Single(await WorkflowDefinitionManager.GetDefinitionsAsync(0, 10, accountId, EntityStatus.Active)).Name);
        first.Name = "a2";
        await WorkflowDefinitionManager.UpdateDefinitionAsync(first);
        Assert.Equal("a2", (await WorkflowDefinitionManager.GetDefinitionAsync(first.Id)).Name);
        Assert.True(await WorkflowDefinitionManager.DeleteWorkflowDefinitionAsync(first.Id));
        // After deletion the definition is no longer found.
        Assert.Null(await WorkflowDefinitionManager.GetDefinitionAsync(first.Id));
    }

    [Fact]
    public async Task StagesAndTheirTasksAreKeptPerDefinition()
    {
        var definitionId = TestHost.NewId();
        // A stage without a name is rejected with null.
        Assert.Null(await WorkflowDefinitionStageManager.CreateWorkflowStageAsync(new WorkflowDefinitionStage { WorkflowDefinitionId = definitionId }));
        var stage = await WorkflowDefinitionStageManager.CreateWorkflowStageAsync(new WorkflowDefinitionStage { WorkflowDefinitionId = definitionId, Name = "s" });
        stage.ManualProgressToNextStage = true;
        await WorkflowDefinitionStageManager.UpdateWorkflowStageAsync(stage);
        // The updated ManualProgressToNextStage flag is kept.
        Assert.True(Assert.Single(await WorkflowDefinitionStageManager.GetWorkflowStagesAsync(definitionId)).ManualProgressToNextStage);

        // Tasks are inserted straight into the entity store, since only their lookup is under
        // test.
        await EntityStore.InsertAsync(new WorkflowTask { WorkflowDefinitionStageId = stage.Id, TaskType = WorkflowTaskType.Notification });
        await EntityStore.InsertAsync(new WorkflowTask { WorkflowDefinitionStageId = stage.Id, TaskType = WorkflowTaskType.Reminder });
        // With page and size both 0, both tasks come back.
        Assert.Equal(2, (await WorkflowDefinitionTaskManager.GetDefinitionTasksAsync(0, 0, stage.Id)).Count);
        // The task type filter leaves only the Reminder task.
        Assert.Single(await WorkflowDefinitionTaskManager.GetDefinitionTasksAsync(0, 0, stage.Id, null, WorkflowTaskType.Reminder));

        Assert.True(await WorkflowDefinitionStageManager.DeleteWorkflowStageAsync(stage.Id));
        Assert.Null(await WorkflowDefinitionStageManager.GetWorkflowStageAsync(stage.Id));
    }

    [Fact]
    public async Task TransitionsAreFoundByTriggerStageAndScope()
    {
        var accountId = TestHost.NewId();
        // SiteId 7 is what the site argument of the lookups below matches.
        var definition = await WorkflowDefinitionManager.CreateDefinitionAsync(new WorkflowDefinition { AccountId = accountId, SiteId = 7 });
        var stage = await WorkflowDefinitionStageManager.CreateWorkflowStageAsync(new WorkflowDefinitionStage
            { WorkflowDefinitionId = definition.Id, Name = "s", ExecutionTriggerType = WorkflowExecutionTriggerType.Controlled });
        // A transition with only an account is rejected with null.
        Assert.Null(await TorroZo.Core.Workflows.WorkflowTransitionManager.CreateNewTransitionAsync(new WorkflowTransition { AccountId = accountId }));
        // No from-stage is set, which makes this the transition into the definition, started by
        // the CustomerCreated trigger.
        var entry = await TorroZo.Core.Workflows.WorkflowTransitionManager.CreateNewTransitionAsync(new WorkflowTransition
        {
            AccountId = accountId, WorkflowDefinitionId = definition.Id, TransitToStageId = stage.Id,
            ExecutionTriggerType = WorkflowExecutionTriggerType.CustomerCreated
        });
        // This transition goes from the stage to another stage id, and has no trigger set.
        var next = await TorroZo.Core.Workflows.WorkflowTransitionManager.CreateNewTransitionAsync(new WorkflowTransition
            { AccountId = accountId, WorkflowDefinitionId = definition.Id, TransitFromStageId = stage.Id, TransitToStageId = stage.Id + 1 });

        var found = Assert.Single(await TorroZo.Core.Workflows.WorkflowTransitionManager.GetTransitionsAsync(accountId, WorkflowExecutionTriggerType.CustomerCreated, null, null, 0, 7));
        Assert.Equal(entry.Id, found.Id);
        // The lookup copies the target stage's trigger (Controlled) onto the transition.
        Assert.Equal(WorkflowExecutionTriggerType.Controlled, found.ToStageExecutionTriggerType);
        // Site 8 doesn't match the definition's site 7, so nothing is found.
        Assert.Empty(await TorroZo.Core.Workflows.WorkflowTransitionManager.GetTransitionsAsync(accountId, WorkflowExecutionTriggerType.CustomerCreated, null, null, 0, 8));
        Assert.Empty(await TorroZo.Core.Workflows.WorkflowTransitionManager.GetTransitionsAsync(accountId, WorkflowExecutionTriggerType.CustomerUpdated));
        // Filtering by from-stage finds only the stage-to-stage transition.
        Assert.Equal(next.Id, Assert.Single(await TorroZo.Core.Workflows.WorkflowTransitionManager.GetTransitionsAsync(accountId, null, stage.Id, null)).Id);
        // This overload is keyed by definition id, and with no stage filters it returns both
        // transitions.
        Assert.Equal(2, (await TorroZo.Core.Workflows.WorkflowTransitionManager.GetTransitionsAsync(definition.Id, null, null)).Count);

        next.TransitToStageId = 0;
        next.TransitFromStageId = 0;
        // With both stage ids zeroed the update is rejected with null.
        Assert.Null(await TorroZo.Core.Workflows.WorkflowTransitionManager.UpdateTransitionAsync(next));
        Assert.True(await TorroZo.Core.Workflows.WorkflowTransitionManager.DeleteTransitionAsync(next.Id));
        // After the delete, only the entry transition into the stage is left for that definition.
        Assert.Single(await TorroZo.Core.Workflows.WorkflowTransitionManager.GetTransitionsAsync(definition.Id, null, stage.Id));
    }
}
