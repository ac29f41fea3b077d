/*
 * Validates job arguments before handing them to the JobCommand data layer, and runs one
 * processing pass over a single job. The lookup and write methods return null, an empty
 * JobCollection or the caller's job without touching storage when a required id or account is not
 * positive. ProcessJobAsync skips jobs that are not due or cannot run, then marks the job
 * InProgress and locked and stores it. It sends the job's notification or reminder messages, then
 * unlocks the job and stores it again. Completed is set only when sending succeeded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorroZo.Common;
using TorroZo.Common.Workflows;
using TorroZo.Data.Jobs;

namespace TorroZo.Core.Workflows;

public class JobManager
{

    public static Task<Job> CreateNewJobAsync(Job job)
    {
        // The null-conditional makes a null job compare as not greater than zero, so a null job
        // and AccountId 0 both yield null without a write.
        if (job?.AccountId > 0)
        {
            return JobCommand.CreateNewJobAsync(job);
        }

        return Task.FromResult((Job)null);
    }


    public static Task<Job> GetWorkflowSchedulerJobAsync(long workflowId)
    {
        if (workflowId <= 0)
        {
            return Task.FromResult((Job)null);
        }

        return JobCommand.GetWorkflowSchedulerJobAsync(workflowId);
    }

    public static Task<JobCollection> GetJobsAsync(long workflowDefinitionId, long transitToStageId,
        long systemEntityRecordId = 0, long customEntityId = 0)
    {
        // Needs the definition and stage ids plus at least one of the two record ids: (5, 7, 0, 0)
        // returns an empty collection, while (5, 7, 0, 12) queries.
        if (workflowDefinitionId <= 0 || transitToStageId <= 0 ||
            (systemEntityRecordId <= 0 && customEntityId <= 0))
        {
            return Task.FromResult(new JobCollection());
        }

        return JobCommand.GetJobsAsync(workflowDefinitionId, transitToStageId, systemEntityRecordId, customEntityId);
    }

    public static Task<Job> GetWorkflowTaskJobAsync(long taskId, long workflowId)
    {
        if (taskId <= 0 || workflowId <= 0)
        {
            return Task.FromResult((Job)null);
        }

        return JobCommand.GetWorkflowTaskJobAsync(taskId, workflowId);
    }


    public static Task<Job> UpdateJobAsync(Job job)
    {
        // An update needs an existing row (Id above zero) as well as an account; both writes in
        // ProcessJobAsync go through this check.
        if (job != null && job.Id > 0 && job.AccountId > 0)
        {
            return JobCommand.UpdateJobAsync(job);
        }

        return Task.FromResult((Job)null);
    }

    public static async Task<Job> ProcessJobAsync(Job job,
        System.Collections.Generic.Dictionary<string, TorroZoMessageVariable>
            attachedStageInputObject = null,
        object attachedStageOutputObject = null,
        bool carryUpdate = true, bool carryLockCheck = true)
    {
        // A null job, or one with no Id or account, is handed back unchanged and is never stored.
        if (!(job?.Id > 0 && job.AccountId > 0))
        {
            return job;
        }

        /**
         * Ignore certain job type from here. These job typically has its own processing steps
         * over their task management. Handled in those processing steps or job managers
         */
        if (job.JobType == JobType.None
            || job.JobType == JobType.Informational)
        {
            return job;
        }

        // Jobs that are finished, belong to an inactive workflow or stage, are not yet due by
        // NextAttemptOnUtc, or are locked come back as is with nothing stored; carryLockCheck
        // false lets the caller process a job even while IsLocked is set.
        if (job.JobStatus == JobStatus.Completed
            || job.JobStatus == JobStatus.Archived
            || job.WorkflowStatus != EntityStatus.Active
            || job.CurrentWorkflowStageStatus != EntityStatus.Active
            || job.NextAttemptOnUtc > DateTime.UtcNow
            || (job.IsLocked && carryLockCheck))
        {
            return job;
        }

        // The job is stored as locked before any message goes out, so a later call that reads the
        // stored job returns at the lock check above until the unlock at the end.
        job.JobStatus = JobStatus.InProgress;
        job.LastAttemptedOnUtc = DateTime.UtcNow;
        job.IsLocked = true;
        job = await JobManager.UpdateJobAsync(job);

        try
        {
            var sent = false;
            switch (job.JobType)
            {
                case JobType.Notification:
                case JobType.Reminder:
                    {
                        //Messages can be sent to multiple queues Email and; If includes sms for same job
                        var associatedMessages = await TorroZo.Core.Messaging.MessageManager.GetMessagesAsync(
                            0, 0, associatedJobId: job.Id);
                        // Messages already linked to the job take priority; the template lookup
                        // below is used only when there are none.
                        if (associatedMessages != null && associatedMessages.Count() > 0)
                        {
                            // Starts true and is ANDed with each send, so one failed send keeps
                            // the job from completing. With two unsent messages where the second
                            // send returns nothing, sent ends false. If every linked message was
                            // already sent, sent stays true and the job completes.
                            sent = true;
                            foreach (var associatedMessage in associatedMessages)
                            {
                                //send only for non sent messages
                                if (!associatedMessage.IsSent)
                                {
                                    // A send counts only when it returns a non-empty result; a
                                    // null result makes the lifted comparison false. Messages that
                                    // already have an Id are not saved again.
                                    sent &= (await TorroZo.Core.Messaging.MessageManager.SendMessageFromTemplateAsync(
                                        attachedStageInputObject,
                                        job.AccountId
                                        , job.SiteId
                                        , job.SalesChannelId
                                        , null
                                        , job.Id
                                        , job.AttemptedByWorkflowTaskId
                                        , job.AttemptedByUserId
                                        , associatedTemplateId: associatedMessage.AssociatedMessageTemplateId
                                        , message: associatedMessage
                                        , saveMessage: !(associatedMessage?.Id > 0)
                                    ))?.Count > 0;
                                }
                            }
                        }
                        else
                        {
                            // Falls back to a template found for the job's account, site, sales
                            // channel and attempting task; if none is found, sent stays false.
                            var messageTemplate =
                                await TorroZo.Core.Messaging.MessageTemplateManager.GetTemplateAsync(
                                    job.AccountId,
                                    job.SiteId,
                                    job.SalesChannelId,
                                    null,
                                    job.AttemptedByWorkflowTaskId);
                            if (messageTemplate != null && messageTemplate.Id > 0)
                            {
                                sent = (await TorroZo.Core.Messaging.MessageManager.SendMessageFromTemplateAsync(
                                    attachedStageInputObject,
                                    job.AccountId
                                    , job.SiteId
                                    , job.SalesChannelId
                                    , null
                                    , job.Id
                                    , job.AttemptedByWorkflowTaskId
                                    , job.AttemptedByUserId
                                    , associatedTemplateId: messageTemplate.Id
                                    , associatedTemplate: messageTemplate
                                    , saveMessage: true
                                ))?.Count > 0;
                            }
                        }
                    }
                    break;
                default:
                    // Any other job type lands in the catch below, so it is logged and left
                    // InProgress rather than thrown to the caller.
                    throw new NotSupportedException("Job Type [" + job.JobType.ToString() + "] Not Supported.");
            }
            if (sent) job.JobStatus = JobStatus.Completed;
        }
        catch (Exception e)
        {
            OeCore.LogError(OeCore.Presets.LogEventIds.Workflow.GENERAL_JOB_ERROR,
                e, "Processing a job failed unexpectedly.");
        }

        // Runs after success or failure alike, so a job never stays locked after an error.
        // A job that failed or sent nothing is left InProgress for the next run.
        job.IsLocked = false;
        return await JobManager.UpdateJobAsync(job);
    }
}
