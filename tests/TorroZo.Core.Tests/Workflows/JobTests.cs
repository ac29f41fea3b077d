/*
 * These tests run jobs through JobManager.ProcessJobAsync and check the status, lock flag and
 * messages each run leaves behind. A notification job sends its unsent SMS and completes. A
 * webhook job stays in progress while its listener refuses requests, and completes on a later
 * pass. Scheduler and reminder jobs stay in progress, a job with no stored row comes back as the
 * same instance, and a job whose workflow is completed is not moved past New. Every job created by
 * NewJob belongs to the same account and workflow.
 */
using TorroZo.Common.Messaging;
using TorroZo.Common.Workflows;
using TorroZo.Core.Messaging;
using TorroZo.Core.Workflows;
using TorroZo.Data;

namespace TorroZo.Core.Tests.WorkflowTests;

public class JobTests
{
    [Fact]
    public async Task ANotificationJobResendsItsUnsentMessagesUntilSentAndAnUnsupportedJobTypeIsLeftUnlocked()
    {
        var accountId = TestHost.NewId();
        // The stage row is inserted directly, and its id serves as both the definition id and the
        // current stage id of the workflow.
        var stage = await EntityStore.InsertAsync(new WorkflowDefinitionStage { Name = "s", Status = EntityStatus.Active });
        var workflow = await WorkflowManager.CreateNewWorkflowAsync(new Workflow
            { AccountId = accountId, WorkflowDefinitionId = stage.Id, CurrentStageId = stage.Id, SystemEntityRecordId = accountId, Status = EntityStatus.Active });
        Job NewJob(JobType type) => new() { AccountId = accountId, AttemptedByWorkflowId = workflow.Id, JobType = type, JobStatus = JobStatus.New, Status = EntityStatus.Active };
        var job = await JobManager.CreateNewJobAsync(NewJob(JobType.Notification));
        // A new job takes the Active status of its workflow's current stage.
        Assert.Equal(EntityStatus.Active, job.CurrentWorkflowStageStatus);
        var sms = await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate
            { AccountId = accountId, MessageType = TorroZoMessageType.SMS, RecipientAddressesInString = "+442071234567", MessageSenderAddress = "+442071234569", MessageContent = "Hi" });
        var unsent = await MessageManager.CreateNewMessageAsync(new TorroZoMessage
            { AssociatedJobId = job.Id, AssociatedMessageTemplateId = sms.Id, RecipientAddressesInString = "+442071234568", MessageType = TorroZoMessageType.SMS });

        // Processing sends the existing unsent SMS, completes the job and releases its lock.
        job = await JobManager.ProcessJobAsync(job);
        Assert.Equal((JobStatus.Completed, false), (job.JobStatus, job.IsLocked));
        Assert.True((await MessageManager.GetMessageAsync(unsent.Id)).IsSent);
        // Only the one message exists, so sending it did not create a second message from the
        // account's template.
        Assert.Single(await MessageManager.GetMessagesAsync(0, 0, associatedJobId: job.Id));

        var other = await JobManager.ProcessJobAsync(await JobManager.CreateNewJobAsync(NewJob(JobType.WorkflowScheduler)));
        // A WorkflowScheduler job processed here is left in progress and unlocked.
        Assert.Equal((JobStatus.InProgress, false), (other.JobStatus, other.IsLocked));
        // Filtering by definition, stage and account returns only the unfinished scheduler job,
        // not the completed notification job.
        Assert.Equal(other.Id, Assert.Single(await JobManager.GetJobsAsync(stage.Id, stage.Id, accountId)).Id);

        // The listener refuses its first four requests.
        using var hook = new TestHost.Listener { FailFirst = 4 };
        var taskId = TestHost.NewId();
        await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate
            { AccountId = accountId, AssociatedWorkflowTaskId = taskId, MessageType = TorroZoMessageType.Webhook, RecipientAddressesInString = hook.Url });
        var hooked = NewJob(JobType.Notification);
        hooked.AttemptedByWorkflowTaskId = taskId;
        // The task id links this job to the webhook template created just above.
        hooked = await JobManager.ProcessJobAsync(await JobManager.CreateNewJobAsync(hooked));
        var payload = Assert.Single(await MessageManager.GetMessagesAsync(0, 0, associatedJobId: hooked.Id));
        // After the first pass the payload is not yet sent and the job stays in progress.
        Assert.Equal((JobStatus.InProgress, false), (hooked.JobStatus, payload.IsSent));
        hooked = await JobManager.ProcessJobAsync(hooked);
        // On the second pass the payload goes through, and the listener has recorded five bodies
        // in total over both passes.
        Assert.Equal((JobStatus.Completed, true, 5), (hooked.JobStatus, (await MessageManager.GetMessageAsync(payload.Id)).IsSent, hook.Bodies.Count));
        var reminder = NewJob(JobType.Reminder);
        reminder.AttemptedByWorkflowTaskId = TestHost.NewId();
        // A reminder job whose task id has no stored task is left in progress.
        Assert.Equal(JobStatus.InProgress, (await JobManager.ProcessJobAsync(await JobManager.CreateNewJobAsync(reminder))).JobStatus);
        var unowned = new Job { Id = TestHost.NewId(), JobType = JobType.Notification, WorkflowStatus = EntityStatus.Active, CurrentWorkflowStageStatus = EntityStatus.Active };
        // A job with no stored row is handed back unchanged as the same instance.
        Assert.Same(unowned, await JobManager.ProcessJobAsync(unowned));

        workflow.Status = EntityStatus.Completed;
        await WorkflowManager.UpdateWorkflowAsync(workflow);
        // Once the workflow is Completed, a new notification job stays New.
        Assert.Equal(JobStatus.New, (await JobManager.ProcessJobAsync(await JobManager.CreateNewJobAsync(NewJob(JobType.Notification)))).JobStatus);
    }
}
