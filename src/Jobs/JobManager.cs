/*
 * Checks arguments before handing job reads and writes to JobCommand, and runs one job from start
 * to finish. Each accessor returns null or an empty collection, without calling the data layer,
 * when the ids it needs are not positive. ProcessJobAsync checks the job's type, status, workflow
 * and stage state, retry time and lock. It then saves a locked Processing state, sends the job's
 * messages through MessageManager, clears the lock and saves again. So UpdateJobAsync runs twice
 * for every job that passes the checks.
 */
using TorroZo.Common.Jobs;
using TorroZo.Common.Messaging;
using TorroZo.Common.Tasks;
using TorroZo.Data.Jobs;
using TorroZo.Presets;
using TorroZo.Core.Messaging;
using TorroZo.Core.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorroZo.Core.Jobs
{
    public class JobManager
    {   
        public static Task<Job> CreateNewJobAsync(Job job)
        {
            // A null job makes the lifted comparison false, so the result is a completed task
            // holding null rather than an exception.
            if (job?.AccountId > 0) 
                return JobCommand.CreateNewJobAsync(job);
            return Task.FromResult<Job>(null);
        }
        public static Task<Job> GetWorkflowSchedulerJobAsync(long workflowId)
        {
            if(workflowId <= 0)
                return Task.FromResult<Job>(null);
            return JobCommand.GetWorkflowSchedulerJobAsync(workflowId: workflowId);
        }
        public static Task<JobCollection> GetJobsAsync(long workflowDefinitionId, long transitToStageId,
            long systemEntityRecordId = 0, long customEntityId = 0)
        {
            // Both workflow ids must be positive and at least one entity id must be too; with
            // systemEntityRecordId 0 and customEntityId 0 the result is an empty collection, not
            // null.
            if(workflowDefinitionId <= 0 || transitToStageId <= 0 || (systemEntityRecordId <= 0 && customEntityId <= 0))
                return Task.FromResult<JobCollection>(new JobCollection());
            return JobCommand.GetJobsAsync(workflowDefinitionId, transitToStageId, systemEntityRecordId, customEntityId);
        }
        public static Task<Job> GetWorkflowTaskJobAsync(long taskId, long workflowId)
        {
            if(taskId <=0 || workflowId <= 0)
                return Task.FromResult<Job>(null);
            return JobCommand.GetWorkflowTaskJobAsync(taskId: taskId, workflowId: workflowId);
        }

        public static Task<Job> UpdateJobAsync(Job job)
        {
            // An update needs both an existing id and an account; a job with Id 0, such as one not
            // yet created, gets null back.
            if (job?.Id > 0 && job.AccountId > 0)
                return JobCommand.UpdateJobAsync(job);
            return Task.FromResult<Job>(null);
        }
        
        /// <summary>
        /// Skipped jobs, and jobs with no id or account, are returned unchanged. A job that passes
        /// the gates is marked Processing and locked, persisted, run (then marked Processed), then
        /// unlocked and persisted again. Passing carryLockCheck as false lets a locked job run anyway.
        /// </summary>
        public static async Task<Job> ProcessJobAsync(Job job, 
            Dictionary<string,TorroZoMessageVariable> attachedStageInputObject = null,
            object attachedStageOutputObject = null,
            bool carryUpdate=true, bool carryLockCheck = true)
        {
            if(!(job?.Id > 0 && job.AccountId > 0))
                return job;
            if(job.JobType == JobType.NonSpecific ||
                job.JobType == JobType.Undetermined)
                return job;
            // If any one of these conditions holds, the job is returned untouched and nothing is
            // saved; a job whose NextAttemptOnUtc is still in the future waits for a later call.
            if(job.JobStatus == JobStatus.Processed || 
                job.JobStatus == JobStatus.Terminated ||
                job.WorkflowStatus != EntityStatus.Active ||
                job.CurrentWorkflowStageStatus != EntityStatus.Active || 
                job.NextAttemptOnUtc > DateTime.UtcNow ||
                (job.IsLocked && carryLockCheck))
                return job;
            job.JobStatus = JobStatus.Processing;
            job.LastAttemptedOnUtc = DateTime.UtcNow;
            job.IsLocked = true;
            // The lock is stored before any sending so other callers that check IsLocked skip this
            // job while it runs.
            job = await UpdateJobAsync(job: job);
            // Failures inside the switch are caught and logged below, so the unlock and second
            // save still run; this includes the NotSupportedException thrown for other job types.
            try
            {
                switch (job.JobType)
                {
                    case JobType.Message:
                    case JobType.ControlledTask:
                        //send message
                        TorroZoMessageCollection associatedMessages =
                            await MessageManager.GetMessagesAsync(messageType: null,
                                associatedJobId: job.Id);
                        // Stored messages linked to the job take precedence; a template is looked
                        // up by the attempting task only when there are none.
                        if (associatedMessages != null && associatedMessages.Count() > 0)
                        {
                            foreach (var resultAssociatedMessage in associatedMessages)
                            {
                                // Messages already marked sent are skipped, so running the job
                                // again does not resend them; storeMessage is passed as true only
                                // when the message's Id is 0 or less.
                                if (resultAssociatedMessage.IsSent == false)
                                    await MessageManager.SendMessageFromTemplateAsync(
                                        messageVariables: attachedStageInputObject,
                                        accountId: job.AccountId,
                                        siteId: job.SiteId,
                                        salesChannelId: job.SalesChannelId,
                                        jobId: job.Id,
                                        taskId: job.AttemptedByWorkflowTaskId,
                                        createdByUserId: job.AttemptedByUserId,
                                        messageTemplateId: resultAssociatedMessage.AssociatedMessageTemplateId,
                                        storeMessage: resultAssociatedMessage.Id <= 0,
                                        message: resultAssociatedMessage);
                            }
                        }
                        else
                        {
                            TorroZoMessageTemplate template = await MessageTemplateManager.GetTemplateAsync(
                                accountId: job.AccountId, siteId: job.SiteId, salesChannelId: job.SalesChannelId,
                                taskId: job.AttemptedByWorkflowTaskId);
                            // Without a matching template nothing is sent, yet control still falls
                            // through to marking the job Processed.
                            if (template != null && template.Id > 0)
                                await MessageManager.SendMessageFromTemplateAsync(
                                    messageVariables: attachedStageInputObject,
                                    accountId: job.AccountId,
                                    siteId: job.SiteId,
                                    salesChannelId: job.SalesChannelId,
                                    jobId: job.Id,
                                    taskId: job.AttemptedByWorkflowTaskId,
                                    createdByUserId: job.AttemptedByUserId,
                                    messageTemplateId: template.Id,
                                    messageTemplate: template,
                                    storeMessage: true);
                        }
                        break;
                    default:
                        throw new NotSupportedException("Job Type [" + job.JobType.ToString() + "] Not Supported.");
                }
                // This line is reached only when the switch completes; after an exception the job
                // is not marked Processed, but it is still unlocked and saved.
                job.JobStatus = JobStatus.Processed;
                
            }
            catch (Exception e)
            {
                OE.LogError(LogEventIds.Workflow.GENERAL_JOB_ERROR, e, "Processing a job failed unexpectedly.");
            }
            job.IsLocked = false;
            // The result is whatever the second save returns, not the local job object.
            return await UpdateJobAsync(job);
        }
    }
}
