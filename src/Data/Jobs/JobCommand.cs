/*
 * Stores and reads jobs, passing each returned job through WithWorkflowAsync, which fills two
 * statuses from the job's workflow and that workflow's current stage. Create and update enrich the
 * stored result, and single lookups take the first match of a predicate. GetJobsAsync first
 * gathers the ids of matching workflows, then lists the open jobs attached to them.
 */
using TorroZo.Common.Workflows;

namespace TorroZo.Data.Jobs;

/// <summary>Jobs, each returned with the status of its workflow and of that workflow's current stage.</summary>
public static class JobCommand
{
    /// <summary>
    /// A null job gives null, so callers can pass a failed insert, update or lookup straight
    /// through. A missing workflow or stage leaves its status Undefined, and a missing workflow
    /// also makes the stage lookup use id 0.
    /// </summary>
    private static async Task<Job> WithWorkflowAsync(Job job)
    {
        if (job == null) return null;
        var workflow = await EntityStore.GetAsync<Workflow>(job.AttemptedByWorkflowId);
        job.WorkflowStatus = workflow?.Status ?? EntityStatus.Undefined;
        job.CurrentWorkflowStageStatus = (await EntityStore.GetAsync<WorkflowDefinitionStage>(workflow?.CurrentStageId ?? 0))?.Status
                                         ?? EntityStatus.Undefined;
        return job;
    }

    public static async Task<Job> CreateNewJobAsync(Job job) => await WithWorkflowAsync(await EntityStore.InsertAsync(job));
    public static async Task<Job> UpdateJobAsync(Job job) => await WithWorkflowAsync(await EntityStore.UpdateAsync(job));

    private static async Task<Job> FirstAsync(Func<Job, bool> where) => await WithWorkflowAsync((await EntityStore.ListAsync(where)).FirstOrDefault());

    /// <summary>
    /// The scheduler job is the one with task id 0, which sets it apart from the workflow's task
    /// jobs.
    /// </summary>
    public static Task<Job> GetWorkflowSchedulerJobAsync(long workflowId) =>
        FirstAsync(j => j.AttemptedByWorkflowId == workflowId && j.AttemptedByWorkflowTaskId == 0 && j.JobType == JobType.WorkflowScheduler);

    public static Task<Job> GetWorkflowTaskJobAsync(long taskId, long workflowId) =>
        FirstAsync(j => j.AttemptedByWorkflowId == workflowId && j.AttemptedByWorkflowTaskId == taskId);

    /// <summary>The unfinished jobs of the definition's workflows standing at the stage for the system or custom entity record.</summary>
    public static async Task<JobCollection> GetJobsAsync(long workflowDefinitionId, long transitToStageId,
        long systemEntityRecordId, long customEntityRecordId)
    {
        var workflowIds = (await EntityStore.ListAsync<Workflow>(w => w.WorkflowDefinitionId == workflowDefinitionId
                && w.CurrentStageId == transitToStageId
                && (systemEntityRecordId <= 0 || w.SystemEntityRecordId == systemEntityRecordId)
                && (customEntityRecordId <= 0 || w.CustomEntityRecordId == customEntityRecordId)))
            .Select(w => w.Id).ToHashSet();
        var result = new JobCollection();
        // Jobs that are Completed, Failed or Archived are left out; any other status counts as
        // open. Each job costs two more lookups in WithWorkflowAsync.
        foreach (var job in await EntityStore.ListAsync<Job>(j => workflowIds.Contains(j.AttemptedByWorkflowId)
                     && j.JobStatus is not (JobStatus.Completed or JobStatus.Failed or JobStatus.Archived)))
            result.Add(await WithWorkflowAsync(job));
        // The list is not paged, so the total equals the number returned.
        result.TotalRecordsCount = result.Count;
        return result;
    }
}
