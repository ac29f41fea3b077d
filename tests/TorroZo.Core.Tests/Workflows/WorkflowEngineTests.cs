/*
 * These tests run the workflow engine end to end, from a trigger through transitions and stages to
 * the jobs and webhooks that stages produce. DesignAsync builds a definition with two stages. Its
 * first stage has one webhook notification task, and the stages are linked by an entry transition
 * with a criteria template and a second transition that always passes. A transition's DotLiquid
 * template passes when it renders "true", so its input variables decide whether a workflow starts.
 * The tests also cover how hourly schedules end, how a Controlled stage is limited per custom
 * entity record, and starting workflows from customer creation.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Customers;
using TorroZo.Common.Messaging;
using TorroZo.Common.Workflows;
using TorroZo.Core.Customers;
using TorroZo.Core.Messaging;
using TorroZo.Core.Workflows;
using TorroZo.Data;

namespace TorroZo.Core.Tests.WorkflowTests;

public class WorkflowEngineTests
{
    /// <summary>An entry on the trigger into a stage whose one task posts a webhook, then on to a last stage.</summary>
    internal static async Task<(WorkflowDefinition Definition, WorkflowDefinitionStage Last, WorkflowTask Task)> DesignAsync(
        long accountId, WorkflowExecutionTriggerType trigger, string criteria, string hookUrl)
    {
        var definition = await WorkflowDefinitionManager.CreateDefinitionAsync(new WorkflowDefinition { AccountId = accountId });
        var first = await WorkflowDefinitionStageManager.CreateWorkflowStageAsync(new WorkflowDefinitionStage
            { WorkflowDefinitionId = definition.Id, Name = "notify", ExecutionTriggerType = WorkflowExecutionTriggerType.Immediate });
        var last = await WorkflowDefinitionStageManager.CreateWorkflowStageAsync(new WorkflowDefinitionStage
            { WorkflowDefinitionId = definition.Id, Name = "done", ExecutionTriggerType = WorkflowExecutionTriggerType.Immediate });
        var task = await EntityStore.InsertAsync(new WorkflowTask { WorkflowDefinitionStageId = first.Id, TaskType = WorkflowTaskType.Notification });
        await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate
            { AccountId = accountId, AssociatedWorkflowTaskId = task.Id, MessageType = TorroZoMessageType.Webhook, RecipientAddressesInString = hookUrl });
        // The entry transition comes from stage 0 and carries the trigger and the caller's
        // criteria; the second transition uses the default trigger and the criteria "true", so it
        // always passes.
        foreach (var (from, to, script) in new[] { (0L, first.Id, criteria), (first.Id, last.Id, "true") })
            await WorkflowTransitionManager.CreateNewTransitionAsync(new WorkflowTransition
            {
                AccountId = accountId, WorkflowDefinitionId = definition.Id, TransitFromStageId = from, TransitToStageId = to,
                ExecutionTriggerType = from == 0 ? trigger : default, CriteriaScript = script,
                CriteriaTranslatorType = WorkflowTransitionCriteriaTranslatorType.DotLiquidTemplate
            });
        return (definition, last, task);
    }

    [Fact]
    public async Task AScheduledStageRepeatsUntilItsCycleIsOver()
    {
        // Each call builds its own account and hourly stage, whose schedule started the given
        // number of hours ago and runs in one-hour periods over a cycle length of 3, then returns
        // the scheduler's next attempt time.
        async Task<DateTime> NextRunAsync(int hoursSinceScheduleStart)
        {
            var accountId = TestHost.NewId();
            var definition = await WorkflowDefinitionManager.CreateDefinitionAsync(new WorkflowDefinition { AccountId = accountId });
            // ManualProgressToNextStage keeps the workflow on this stage, so its scheduler job
            // carries the stage's schedule.
            var stage = await WorkflowDefinitionStageManager.CreateWorkflowStageAsync(new WorkflowDefinitionStage
            {
                WorkflowDefinitionId = definition.Id, Name = "hourly", ExecutionTriggerType = WorkflowExecutionTriggerType.HourlyScheduled,
                ManualProgressToNextStage = true, ExecutionScheduleCyclePeriodInterval = 1, ExecutionScheduleCycleLength = 3,
                ExecutionScheduleStartDateTime = DateTime.UtcNow.AddHours(-hoursSinceScheduleStart)
            });
            await WorkflowTransitionManager.CreateNewTransitionAsync(new WorkflowTransition
            {
                AccountId = accountId, WorkflowDefinitionId = definition.Id, TransitToStageId = stage.Id, CriteriaScript = "true",
                ExecutionTriggerType = WorkflowExecutionTriggerType.OrderCreatedOnClient,
                CriteriaTranslatorType = WorkflowTransitionCriteriaTranslatorType.DotLiquidTemplate
            });
            await WorkflowManager.ProcessImmediateWorkflowAsync(accountId, WorkflowExecutionTriggerType.OrderCreatedOnClient, systemEntityRecordId: 5);
            var workflow = Assert.Single(await EntityStore.ListAsync<Workflow>(w => w.WorkflowDefinitionId == definition.Id));
            return (await JobManager.GetWorkflowSchedulerJobAsync(workflow.Id)).NextAttemptOnUtc;
        }

        // A start one hour ago falls inside the cycle of 3, so the next run comes about an hour
        // from now, within the 50 to 70 minute window.
        Assert.InRange(await NextRunAsync(1), DateTime.UtcNow.AddMinutes(50), DateTime.UtcNow.AddMinutes(70));
        // A start ten hours ago is past the cycle of 3, so no further run is scheduled and the
        // next attempt is DateTime.MaxValue.
        Assert.Equal(DateTime.MaxValue, await NextRunAsync(10));
    }

    [Fact]
    public async Task AControlledStageIsStartedOnceForEachCustomEntityRecordAndOtherMatchesStillStart()
    {
        var accountId = TestHost.NewId();
        var definition = await WorkflowDefinitionManager.CreateDefinitionAsync(new WorkflowDefinition { AccountId = accountId, TargetCustomEntityId = 7 });
        var stages = new List<WorkflowDefinitionStage>();
        // Two held stages are reached by the same trigger, one Controlled and one Immediate, so
        // each event can start two workflows.
        foreach (var trigger in new[] { WorkflowExecutionTriggerType.Controlled, WorkflowExecutionTriggerType.Immediate })
        {
            stages.Add(await WorkflowDefinitionStageManager.CreateWorkflowStageAsync(new WorkflowDefinitionStage
                { WorkflowDefinitionId = definition.Id, Name = "held", ExecutionTriggerType = trigger, ManualProgressToNextStage = true }));
            await WorkflowTransitionManager.CreateNewTransitionAsync(new WorkflowTransition
            {
                AccountId = accountId, WorkflowDefinitionId = definition.Id, TransitToStageId = stages[^1].Id, CriteriaScript = "true",
                ExecutionTriggerType = WorkflowExecutionTriggerType.OrderCreatedOnClient, CriteriaTranslatorType = WorkflowTransitionCriteriaTranslatorType.DotLiquidTemplate
            });
        }
        // Record 1 is sent twice, to show the Controlled stage starts only once for it.
        foreach (var record in new long[] { 1, 1, 2 })
            await WorkflowManager.ProcessImmediateWorkflowAsync(accountId, WorkflowExecutionTriggerType.OrderCreatedOnClient, customEntityId: 7, customEntityRecordId: record);
        var workflows = await EntityStore.ListAsync<Workflow>(w => w.WorkflowDefinitionId == definition.Id);
        // The Controlled stage has one workflow for each of records 1 and 2, though record 1
        // arrived twice.
        Assert.Equal([1, 2], workflows.Where(w => w.CurrentStageId == stages[0].Id).Select(w => w.CustomEntityRecordId).Order());
        // The Immediate stage starts a workflow on every event, repeated record included.
        Assert.Equal([1, 1, 2], workflows.Where(w => w.CurrentStageId == stages[1].Id).Select(w => w.CustomEntityRecordId).Order());
    }

    [Fact]
    public async Task AnEventStartsAMatchingWorkflowWhichRunsItsTaskAndAdvancesToItsEnd()
    {
        var accountId = TestHost.NewId();
        using var hook = new TestHost.Listener();
        var (definition, last, task) = await DesignAsync(accountId, WorkflowExecutionTriggerType.OrderCreatedOnClient,
            "{% if name == 'Acme' %}true{% endif %}", hook.Url);
        Dictionary<string, TorroZoMessageVariable> Input(string name) =>
            new() { ["name"] = new() { VariableName = "name", Data = name, DataFullClassName = typeof(string).FullName } };

        await WorkflowManager.ProcessImmediateWorkflowAsync(accountId, WorkflowExecutionTriggerType.OrderCreatedOnClient,
            messageVariableInput: Input("Other"), systemEntityRecordId: 5);
        // Input "Other" fails the criteria, so no workflow is created.
        Assert.Empty(await EntityStore.ListAsync<Workflow>(w => w.WorkflowDefinitionId == definition.Id));
        await WorkflowManager.ProcessImmediateWorkflowAsync(accountId, WorkflowExecutionTriggerType.OrderCreatedOnClient,
            messageVariableInput: Input("Acme"), systemEntityRecordId: 5);

        var workflow = Assert.Single(await EntityStore.ListAsync<Workflow>(w => w.WorkflowDefinitionId == definition.Id));
        // With input "Acme" the workflow runs straight to the last stage and is Completed.
        Assert.Equal((last.Id, EntityStatus.Completed), (workflow.CurrentStageId, workflow.Status));
        var scheduler = await JobManager.GetWorkflowSchedulerJobAsync(workflow.Id);
        // The scheduler job ends Completed and unlocked.
        Assert.Equal((JobStatus.Completed, false), (scheduler.JobStatus, scheduler.IsLocked));
        var taskJob = await JobManager.GetWorkflowTaskJobAsync(task.Id, workflow.Id);
        Assert.Equal(JobStatus.Completed, taskJob.JobStatus);
        Assert.Single(hook.Bodies);
        // The task's job sends exactly one webhook, and its stored payload is marked sent.
        Assert.True(Assert.Single(await WebhookPayloadManager.GetPayloadsAsync(0, 0, taskJob.Id)).IsSent);
    }

    [Fact]
    public async Task ACreatedCustomerStartsTheWorkflowsOfItsAccount()
    {
        // A stored active account is needed for the customer to belong to.
        var account = await EntityStore.InsertAsync(new TorroZoAccount { Name = "Shop", Status = EntityStatus.Active });
        using var hook = TestHost.StaffChat();
        // The criteria read the new customer's Name, so only a customer named Acme starts the
        // workflow.
        await DesignAsync(account.Id, WorkflowExecutionTriggerType.CustomerCreated, "{% if customer.Name == 'Acme' %}true{% endif %}", hook.Url);

        var customer = await CustomerManager.CreateCustomerAsync(new Customer { OwnerAccountId = account.Id, Name = "Acme" });
        Assert.Equal(customer.Id, (await CustomerManager.GetCustomerAsync(customer.Id)).Id);
        // the staff chat notice, then the workflow's webhook
        Assert.Equal(2, hook.Bodies.Count);
        // The first body is the staff chat notice, which names the customer.
        Assert.Contains("Acme", hook.Bodies[0]);
    }
}
