/*
 * Starts workflows when an event fires and moves them stage by stage through persisted jobs.
 * ProcessImmediateWorkflowAsync looks up the account's transitions for a trigger, renders each
 * DotLiquid criterion against the event's variables, and passes each match to
 * ScheduleWorkflowAsync. That method creates the workflow and its scheduler job when new, locks
 * the job, runs one job per task of the current stage, and, once all tasks complete on an
 * automatic stage, calls ProcessAvailableTransitionsAsync to move on. Both share and mutate the
 * same Workflow and Job objects, which the caller saves after ScheduleNextExecutionTime sets the
 * next due time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotLiquid;
using Newtonsoft.Json;
using TorroZo.Common.Workflows;
using TorroZo.Data.Workflows;
using TorroZo.Restme;

namespace TorroZo.Core.Workflows;

/// <summary>
/// All state lives in the Workflow and Job objects passed around and in the persisted store; the
/// class keeps no fields.
/// </summary>
public static class WorkflowManager
{
    /// <summary>
    /// Blocks the calling thread until the async version finishes, taking every identifier from the
    /// helper and building the variable input with GenerateInput from the extra parameters.
    /// Everything inside the task is caught and logged, so the Wait normally returns without
    /// rethrowing transition errors.
    /// </summary>
    public static void ProcessImmediateWorkflow(TorroZoMessageTemplateHelper messageHelper,
                                                Dictionary<string, TorroZoMessageVariable> extraParameters = default)
    {
        ProcessImmediateWorkflowAsync(
                                      messageHelper.OwnerAccountId,
                                      messageHelper.TriggerType,
                                      messageHelper.EntityFullClassName,
                                      messageHelper.CustomEntityId,
                                      messageHelper.OperatorUserId,
                                      messageHelper.SiteId,
                                      messageHelper.SalesChannelId,
                                      messageHelper.GenerateInput(extraParameters),
                                      messageHelper.SystemEntityRecordId,
                                      messageHelper.CustomEntityRecordId)
           .Wait();
    }

    //it does accept the workflow - means the workflow will be processed as per the designed workflow
    //if an entity is considered vital to the consuming of the workflow e.g. aysnc termination of a client, then the entity  passed as param is important
    //but if its quick workflow e.g. generate an sms to admin when a client register then we do not need to fetch the entity just trigger the workflow
    public static Task ProcessImmediateWorkflowAsync(long accountId,
                                                     WorkflowExecutionTriggerType triggerType,
                                                     string entityFullClassName = default,
                                                     long customEntityId = 0,
                                                     long operatorUserId = 0,
                                                     long siteId = 0,
                                                     long salesChannelId = 0,
                                                     Dictionary<string, TorroZoMessageVariable>
                                                         messageVariableInput = default,
                                                     long systemEntityRecordId = 0,
                                                     long customEntityRecordId = 0)
    {
        // The whole evaluation runs on a thread-pool task; awaiting the returned task waits until
        // every matched transition has been scheduled, one after another.
        return Task.Run(async () =>
        {
            // A non-positive account id ends the task silently, with nothing logged and nothing
            // scheduled.
            if (accountId <= 0)
            {
                return;
            }

            try
            {
                // This call gives the trigger type and no source stage, while
                // ProcessAvailableTransitionsAsync makes the reverse call, with no trigger type
                // and the current stage as source.
                var availableWorkflowTransitions = await
                                                       WorkflowTransitionManager
                                                          .GetTransitionsAsync(
                                                                               accountId,
                                                                               triggerType, null,
                                                                               entityFullClassName,
                                                                               customEntityId, siteId,
                                                                               salesChannelId);
                // A null collection makes the comparison false, so the loop is skipped just as for
                // an empty one.
                if (availableWorkflowTransitions?.Count() > 0)
                {
                    foreach (var transition in availableWorkflowTransitions)
                    {
                        // Starts false so that a parse or render failure, or an unsupported
                        // translator type, leaves the transition unmatched.
                        var translatedValue = false;
                        switch (transition.CriteriaTranslatorType)
                        {
                            case WorkflowTransitionCriteriaTranslatorType.DotLiquidTemplate:
                                try
                                {
                                    // A missing or empty criterion is replaced by the literal
                                    // template false, which renders as the plain text false and so
                                    // never matches.
                                    var script = transition.CriteriaScript.GetStringValueOrEmpty();
                                    if (script.IsNullOrEmpty())
                                    {
                                        script = "false";
                                    }

                                    // The variable input becomes a DotLiquid hash and the
                                    // template's rendered text is turned into a bool; for example,
                                    // a script that outputs true only inside an if block matches
                                    // just when that block's condition holds for the given
                                    // variables.
                                    translatedValue =
                                        Template
                                           .Parse(script)
                                           .Render(
                                                   Hash.FromDictionary (messageVariableInput.GetDictionaryObject()))
                                           .GetBooleanValueFromObject();
                                }
                                catch (Exception e)
                                {
                                    // A bad template is logged and the loop goes on with this
                                    // transition treated as false.
                                    OeCore.LogError(OeCore.Presets.LogEventIds.Workflow.GENERAL_WORKFLOW_TRANSITION_ERROR,
                                                    e,
                                                    "Failed parsing the transition criteria - it should always return only true or false");
                                }

                                break;

                            // Only DotLiquid criteria are evaluated; a transition with any other
                            // translator type is never scheduled here.
                            default:
                                translatedValue = false;
                                break;
                        }

                        try
                        {
                            if (translatedValue)
                            {
                                // This duplicate guard applies only when the target stage is
                                // Controlled; any other target stage gets a new workflow for every
                                // matching event.
                                if (transition.ToStageExecutionTriggerType == WorkflowExecutionTriggerType.Controlled)
                                {
                                    // we need to check here if the process was already initiated or not
                                    // if initiated , then we do not add a new process - this is to avoid duplication of processing
                                    // the controlled trigger workflow
                                    var uncompletedProcessJobs = await
                                                                     JobManager
                                                                        .GetJobsAsync (
                                                                             transition.WorkflowDefinitionId,
                                                                             transition.TransitToStageId,
                                                                             systemEntityRecordId,
                                                                             customEntityRecordId);
                                    if (uncompletedProcessJobs?.Count > 0)
                                    {
                                        // Skips only this transition; later transitions in the
                                        // loop are still evaluated.
                                        continue;
                                    }
                                }

                                // Id is left unset, so ScheduleWorkflowAsync treats this as new,
                                // creates it with its scheduler job, and may run its first stage
                                // at once, before the next transition is looked at. The input is
                                // stored as JSON because later stages read it back from
                                // CurrentStageJsonInput.
                                await ScheduleWorkflowAsync(new()
                                {
                                    AccountId               = transition.AccountId,
                                    WorkflowDefinitionId    = transition.WorkflowDefinitionId,
                                    CreatedOnUtc            = DateTime.UtcNow,
                                    CurrentStageId          = transition.TransitToStageId,
                                    CurrentStageJsonInput   = messageVariableInput.JsonSerialize(true),
                                    LastUpdatedOnUtc        = DateTime.UtcNow,
                                    Status                  = EntityStatus.Active,
                                    AssociatedUserId        = operatorUserId,
                                    SystemEntityRecordId    = systemEntityRecordId,
                                    CustomEntityRecordId    = customEntityRecordId,
                                    CurrentStageStartedOnUtc = DateTime.UtcNow
                                });
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure for one transition is logged and does not stop the
                            // remaining transitions.
                            OeCore.LogError(OeCore.Presets.LogEventIds.Workflow.GENERAL_WORKFLOW_SCHEDULER_ERROR,
                                            e,
                                            "Failed processing a new workflow");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the transition lookup itself throws; only the exception message is
                // used as the log text.
                OeCore.LogError(e.Message, e);
            }
        });
    }

    /// <summary>
    /// Runs one pass of a workflow: a workflow with a non-positive Id is created together with a
    /// scheduler job, an existing one loads its job, and the pass goes on only if that job is due,
    /// open and unlocked. A null workflow or a non-positive account id returns without effect.
    /// </summary>
    public static async Task ScheduleWorkflowAsync(Workflow existingOrNewWorkflow)
    {
        if (existingOrNewWorkflow is null || existingOrNewWorkflow.AccountId <= 0)
        {
            return;
        }

        Job workflowSchedulerJob = null;
        if (existingOrNewWorkflow.Id <= 0)
        {
            // CreateNewWorkflowAsync yields null when the account or current stage id is not
            // positive; no scheduler job is then made, the gate below fails, and the method ends
            // without saving anything.
            existingOrNewWorkflow = await CreateNewWorkflowAsync(existingOrNewWorkflow);
            if (existingOrNewWorkflow?.Id > 0)
            {
                // Unlike task jobs, which carry their task id, this job has
                // AttemptedByWorkflowTaskId 0, and NextAttemptOnUtc set to now makes it due in the
                // gate below.
                workflowSchedulerJob = await JobManager.CreateNewJobAsync(new()
                {
                    AccountId             = existingOrNewWorkflow.AccountId
                  , AttemptedByWorkflowTaskId = 0
                  , Status              = EntityStatus.Active
                  , JobStatus           = JobStatus.New
                  , CreatedOnUtc        = DateTime.UtcNow
                  , LastAttemptedOnUtc  = DateTime.UtcNow
                  , NextAttemptOnUtc    = DateTime.UtcNow
                  , TotalAttempts       = 0
                  , AttemptedByUserId   = existingOrNewWorkflow.AssociatedUserId
                  , JobType             = JobType.WorkflowScheduler
                  , AttemptedByWorkflowId = existingOrNewWorkflow.Id
                });
            }
        }
        else
        {
            // An existing workflow reuses its scheduler job, whose status and lock decide whether
            // this pass runs.
            workflowSchedulerJob = await JobManager.GetWorkflowSchedulerJobAsync(existingOrNewWorkflow.Id);
        }

        // If any check fails, the method returns without saving the workflow; a job whose next
        // attempt is DateTime.MaxValue can never pass the time check again, which is how
        // ScheduleNextExecutionTime stops a workflow.
        if (workflowSchedulerJob?.Id > 0
         && workflowSchedulerJob.JobStatus    != JobStatus.Completed
         && workflowSchedulerJob.JobStatus    != JobStatus.Failed
         && workflowSchedulerJob.WorkflowStatus == EntityStatus.Active
         && workflowSchedulerJob.CurrentWorkflowStageStatus == EntityStatus.Active
         && workflowSchedulerJob.NextAttemptOnUtc <= DateTime.UtcNow
         && !workflowSchedulerJob.IsLocked)
        {
            // Status, attempt time and lock are set in memory and then persisted together before
            // any task runs.
            workflowSchedulerJob.JobStatus = JobStatus.Scheduled;
            workflowSchedulerJob.LastAttemptedOnUtc = DateTime.UtcNow;
            workflowSchedulerJob.IsLocked = true; // we must lock the job for processing as many tasks are happening simultaneously
            workflowSchedulerJob = await JobManager.UpdateJobAsync(workflowSchedulerJob);
            // The job returned from the update replaces the local one; if the update returns null
            // or an unlocked job, no tasks run, but the workflow's LastUpdatedOnUtc is still saved
            // below.
            if (workflowSchedulerJob?.Id > 0 && workflowSchedulerJob.IsLocked)
            {
                try
                {
                    // Stage and task definitions are read fresh on every pass, so edits to them
                    // take effect on the next scheduler run.
                    var stage = await WorkflowDefinitionStageManager
                                   .GetWorkflowStageAsync(
                                                          existingOrNewWorkflow.CurrentStageId);
                    var stageTasks = await WorkflowDefinitionTaskManager.GetDefinitionTasksAsync(
                                          0      , 0
                                        , existingOrNewWorkflow.CurrentStageId);

                    // Holds the task ids whose jobs end this pass Completed; its count is compared
                    // with the number of stage tasks below.
                    var completedCurrentStageTasks = new List<long>();
                    // A count is never negative, so this test only rejects a null task collection;
                    // an empty one still goes on.
                    if (stageTasks?.Count >= 0)
                    {
                        if (stage?.Id > 0)
                        {
                            foreach (var task in stageTasks)
                            {
                                // An existing job for this task and workflow is reused across
                                // passes; otherwise a new one is created, typed from the task's
                                // TaskType and due now.
                                var stageTaskJob = await JobManager.GetWorkflowTaskJobAsync(task.Id
                                                      , existingOrNewWorkflow.Id);
                                if (stageTaskJob is null || stageTaskJob.Id <= 0)
                                {
                                    stageTaskJob = await
                                                       JobManager.CreateNewJobAsync(new()
                                                       {
                                                           AccountId             = existingOrNewWorkflow.AccountId
                                                         , AttemptedByWorkflowTaskId = task.Id
                                                         , Status              = EntityStatus.Active
                                                         , JobStatus           = JobStatus.New
                                                         , CreatedOnUtc        = DateTime.UtcNow
                                                         , LastAttemptedOnUtc  = DateTime.UtcNow
                                                         , NextAttemptOnUtc    = DateTime.UtcNow
                                                         , TotalAttempts       = 0
                                                         , AttemptedByUserId   = existingOrNewWorkflow.AssociatedUserId
                                                         , JobType             = task.TaskType.ToJobType()
                                                         , AttemptedByWorkflowId = existingOrNewWorkflow.Id
                                                       });
                                }

                                // Every task job is handed to ProcessJobAsync on every pass, with
                                // the stored JSON input turned back into message variables; the
                                // returned job replaces the local one and its status decides
                                // completion.
                                stageTaskJob = await
                                                   JobManager
                                                      .ProcessJobAsync(stageTaskJob
                                                                     , existingOrNewWorkflow
                                                                          .CurrentStageJsonInput
                                                                          .GetMessageVariableDictionaryObject(),
                                                                       null, true, true);
                                // A job counts only if it finished Completed and still carries its
                                // task id.
                                if (stageTaskJob.JobStatus == JobStatus.Completed
                                 && stageTaskJob.AttemptedByWorkflowTaskId > 0)
                                {
                                    completedCurrentStageTasks.Add(stageTaskJob.AttemptedByWorkflowTaskId);
                                }
                            }

                            // Equal counts mean every task completed this pass; a stage with no
                            // tasks gives 0 and 0 and advances at once. A stage marked
                            // ManualProgressToNextStage stays put here even when all its tasks are
                            // done.
                            if (completedCurrentStageTasks.Count == stageTasks?.Count
                             && !stage.ManualProgressToNextStage)
                            {
                                // we will get the next stage transition and check its available or not
                                // if not available we will keep consuming the current job
                                await ProcessAvailableTransitionsAsync(existingOrNewWorkflow,
                                                                       workflowSchedulerJob);
                            }

                            // ProcessAvailableTransitionsAsync marks the job Completed when no
                            // transition leaves the stage, which skips rescheduling. Because it
                            // moves this same workflow object, CurrentStageId may now differ from
                            // the stage loaded above, so the new stage is fetched to compute the
                            // time.
                            if (workflowSchedulerJob.JobStatus != JobStatus.Completed &&
                                workflowSchedulerJob.JobStatus != JobStatus.Failed)
                            {
                                // now the workflow scheduler job must be rescheduled to new execution time
                                workflowSchedulerJob.NextAttemptOnUtc =
                                    ScheduleNextExecutionTime(DateTime.UtcNow
                                                            , existingOrNewWorkflow.CurrentStageStartedOnUtc
                                                            , stage.Id == existingOrNewWorkflow.CurrentStageId
                                                                  ? stage
                                                                  : await WorkflowDefinitionStageManager
                                                                       .GetWorkflowStageAsync(
                                                                            existingOrNewWorkflow
                                                                               .CurrentStageId));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure in task processing or transitions is logged; the lock release
                    // after the catch still runs.
                    OeCore.LogError(OeCore.Presets.LogEventIds.Workflow.GENERAL_WORKFLOW_SCHEDULER_ERROR,
                                    e,
                                    "Processing a workflow failed unexpectedly.");
                }

                // release the locking
                workflowSchedulerJob.IsLocked = false;
                // This update persists the unlock together with the new NextAttemptOnUtc and any
                // Completed status set during the pass.
                await JobManager.UpdateJobAsync(workflowSchedulerJob);
            }
            // Saving the workflow persists a stage change or a Completed status set by
            // ProcessAvailableTransitionsAsync.
            existingOrNewWorkflow.LastUpdatedOnUtc = DateTime.UtcNow;
            existingOrNewWorkflow = await UpdateWorkflowAsync(existingOrNewWorkflow);
        }
    }

    /// <summary>
    /// Advances a workflow whose current stage has finished. Transitions leaving the current stage
    /// are fetched with no trigger type, and each DotLiquid criterion is rendered against the
    /// workflow's stored input; the first match moves this workflow and runs the new stage's tasks,
    /// and each later match starts a separate workflow at its target stage. With no transitions at
    /// all, the scheduler job and workflow are marked Completed for the caller to save.
    /// </summary>
    private static async Task ProcessAvailableTransitionsAsync(Workflow existingOrNewWorkflow,
                                                               Job workflowSchedulerJob)
    {
        // now the current task is settled, we need to futher see the navigation to next stage does indeed exists or not
        var availableWorkflowTransitions = await WorkflowTransitionManager.GetTransitionsAsync(
                                               existingOrNewWorkflow.AccountId, null,
                                               existingOrNewWorkflow.CurrentStageId,
                                               existingOrNewWorkflow
                                                  .TargetSystemEntityFullClassName,
                                               existingOrNewWorkflow.TargetCustomEntityId,
                                               existingOrNewWorkflow.SiteId,
                                               existingOrNewWorkflow.SalesChannelId);
        if (availableWorkflowTransitions?.Count > 0)
        {
            // Counts matches so only the first one reuses the current workflow. For example, with
            // three transitions where the second and third match, the second moves this workflow
            // at count 1 and the third starts a new one at count 2.
            var matchedTransitionCount = 0;
            foreach (var transition in availableWorkflowTransitions)
            {
                // Only DotLiquid criteria are handled; transitions of other translator types are
                // passed over without effect.
                switch (transition.CriteriaTranslatorType)
                {
                    case WorkflowTransitionCriteriaTranslatorType.DotLiquidTemplate:
                        // we will be using dotliquid to translate the value parameter
                        var criteriaInput = new Hash();
                        // Each entry of the stored JSON input is added under its VariableName, not
                        // its dictionary key, after Data is converted to the type named by
                        // DataFullClassName, so the template sees that type. Entries without a
                        // class name are left out. A name Type.GetType cannot resolve makes
                        // Convert.ChangeType throw, which ends the pass in the caller's catch.
                        var jobStageInputs = existingOrNewWorkflow.CurrentStageJsonInput
                                                                  .JsonDeserialize<Dictionary<string,
                                                                           TorroZoMessageVariable>>();
                        if (jobStageInputs?.Count > 0)
                        {
                            foreach (var inputKeyValue in jobStageInputs)
                            {
                                if (inputKeyValue.Value is not null
                                 && inputKeyValue.Value?.DataFullClassName.IsNotNullOrEmpty() == true)
                                {
                                    criteriaInput.Add(inputKeyValue.Value.VariableName,
                                                      Convert.ChangeType(inputKeyValue.Value.Data,
                                                                         Type.GetType(inputKeyValue.Value
                                                                                 .DataFullClassName)));
                                }
                            }
                        }

                        // The rendered text is turned into a bool the same way as for the entry
                        // criteria.
                        var boolCheck = Template.Parse(transition.CriteriaScript)
                                                .Render(Hash.FromDictionary (criteriaInput))
                                                .GetBooleanValueFromObject();
                        if (boolCheck)
                        {
                            matchedTransitionCount++;
                            // This is the same object as existingOrNewWorkflow, so the stage
                            // change below is also seen by the caller, which relies on it when
                            // rescheduling.
                            var currentOperatingWorkflow = existingOrNewWorkflow;
                            if (matchedTransitionCount == 1)
                            {
                                // Moving the stage restarts CurrentStageStartedOnUtc, and the
                                // change is saved before the new stage's tasks run.
                                currentOperatingWorkflow.CurrentStageId             = transition.TransitToStageId;
                                currentOperatingWorkflow.LastUpdatedOnUtc           = DateTime.UtcNow;
                                currentOperatingWorkflow.CurrentStageStartedOnUtc   = DateTime.UtcNow;
                                currentOperatingWorkflow = await UpdateWorkflowAsync(currentOperatingWorkflow);

                                var newStage = await WorkflowDefinitionStageManager
                                                  .GetWorkflowStageAsync(
                                                                         currentOperatingWorkflow.CurrentStageId);
                                var newStageTasks = await WorkflowDefinitionTaskManager.GetDefinitionTasksAsync(
                                                        0      , 0
                                                      , currentOperatingWorkflow.CurrentStageId);
                                var completedCurrentStageTasks = new List<long>();
                                // Tasks run only if a stage was found under the id just set.
                                if (newStage?.Id == currentOperatingWorkflow.CurrentStageId)
                                {
                                    if (newStageTasks?.Count >= 0)
                                    {
                                        foreach (var task in newStageTasks)
                                        {
                                            // Task jobs are looked up and created under the same
                                            // workflow id, so the new stage's jobs belong to this
                                            // workflow.
                                            Job stageTaskJob = await JobManager.GetWorkflowTaskJobAsync (
                                                                           task.Id
                                                                      ,    existingOrNewWorkflow.Id);
                                            if (stageTaskJob is null || stageTaskJob.Id <= 0)
                                            {
                                                stageTaskJob = await
                                                                   JobManager
                                                                      .CreateNewJobAsync(new()
                                                                       {
                                                                           AccountId = existingOrNewWorkflow.AccountId
                                                                         , AttemptedByWorkflowTaskId = task.Id
                                                                         , Status          = EntityStatus.Active
                                                                         , JobStatus       = JobStatus.New
                                                                         , CreatedOnUtc    = DateTime.UtcNow
                                                                         , LastAttemptedOnUtc = DateTime.UtcNow
                                                                         , NextAttemptOnUtc = DateTime.UtcNow
                                                                         , TotalAttempts   = 0
                                                                         , AttemptedByUserId = existingOrNewWorkflow
                                                                                                  .AssociatedUserId
                                                                         , JobType         = task.TaskType.ToJobType()
                                                                         , AttemptedByWorkflowId = existingOrNewWorkflow.Id
                                                                       });
                                            }

                                            // Same processing as in ScheduleWorkflowAsync, with
                                            // the input deserialized straight from the stored
                                            // JSON.
                                            stageTaskJob = await
                                                               JobManager.ProcessJobAsync(
                                                                   stageTaskJob
                                                                 , currentOperatingWorkflow.CurrentStageJsonInput
                                                                     .JsonDeserialize<
                                                                          Dictionary<string,
                                                                              TorroZoMessageVariable>>(),
                                                                   null, true, true);
                                            if (stageTaskJob.JobStatus == JobStatus.Completed
                                             && stageTaskJob.AttemptedByWorkflowTaskId > 0)
                                            {
                                                completedCurrentStageTasks.Add(stageTaskJob.AttemptedByWorkflowTaskId);
                                            }
                                        }

                                        // Recursing with the same workflow lets one pass run
                                        // through a chain of automatic stages; it stops at a stage
                                        // with unfinished tasks, a manual stage, a stage whose
                                        // criteria all fail, or one with no outgoing transitions,
                                        // where the job is marked Completed.
                                        if (completedCurrentStageTasks.Count == newStageTasks?.Count
                                         && !newStage.ManualProgressToNextStage)
                                        {
                                            // we will get the next stage transition and check its available or not
                                            // if not available we will keep consuming the current job
                                            await ProcessAvailableTransitionsAsync(existingOrNewWorkflow,
                                                                                   workflowSchedulerJob);
                                        }

                                        // The outer ScheduleWorkflowAsync computes this time again
                                        // from the same current stage after this returns, so the
                                        // outermost value is the one saved.
                                        if (workflowSchedulerJob.JobStatus != JobStatus.Completed &&
                                            workflowSchedulerJob.JobStatus != JobStatus.Failed)
                                        {
                                            // now the workflow scheduler job must be rescheduled to new execution time
                                            workflowSchedulerJob.NextAttemptOnUtc =
                                                ScheduleNextExecutionTime(DateTime.UtcNow
                                                                      , existingOrNewWorkflow.CurrentStageStartedOnUtc
                                                                      , newStage.Id == existingOrNewWorkflow.CurrentStageId
                                                                           ? newStage
                                                                           : await WorkflowDefinitionStageManager
                                                                                .GetWorkflowStageAsync(
                    existingOrNewWorkflow.CurrentStageId));

                                        }
                                    }
                                }
                            }
                            else
                            {
                                // since its multiple stage route we will activate whereever the workflow navigates to
                                currentOperatingWorkflow = new Workflow
                                {
                                    AccountId           = existingOrNewWorkflow.AccountId
                                  , CreatedOnUtc        = DateTime.UtcNow
                                  , CurrentStageId      = transition.TransitToStageId
                                  , CurrentStageJsonInput = existingOrNewWorkflow.CurrentStageJsonInput
                                  , LastUpdatedOnUtc    = DateTime.UtcNow
                                  , Status              = EntityStatus.Active
                                  , AssociatedUserId    = existingOrNewWorkflow.AssociatedUserId
                                  , SystemEntityRecordId = existingOrNewWorkflow.SystemEntityRecordId
                                  , CustomEntityRecordId = existingOrNewWorkflow.CustomEntityRecordId
                                  , WorkflowDefinitionId = existingOrNewWorkflow.WorkflowDefinitionId
                                };
                                // The new workflow has no Id, so ScheduleWorkflowAsync creates it
                                // with its own scheduler job and may run its stage at once; its
                                // input JSON, user, records and definition are copied from the
                                // current workflow.
                                await ScheduleWorkflowAsync(currentOperatingWorkflow);
                            }
                        }

                        break;
                }
            }
        }
        else
        {
            // Completion is only set in memory here; ScheduleWorkflowAsync saves both after this
            // returns, and the Completed job status skips rescheduling.
            workflowSchedulerJob.JobStatus = JobStatus.Completed;
            existingOrNewWorkflow.Status   = EntityStatus.Completed;
        }
    }

    /// <summary>
    /// Returns a null workflow instead of calling the command layer when the account or current
    /// stage id is not positive; callers check the result's Id.
    /// </summary>
    public static Task<Workflow> CreateNewWorkflowAsync(Workflow newWorkflow)
    {
        return newWorkflow?.AccountId > 0 && newWorkflow.CurrentStageId > 0
                   ? WorkflowCommand.CreateNewWorkflowAsync(newWorkflow)
                   : Task.FromResult(default(Workflow));
    }

    /// <summary>
    /// Also requires a positive Id; otherwise the result is null and storage is not touched.
    /// </summary>
    public static Task<Workflow> UpdateWorkflowAsync(Workflow workflow)
    {
        return workflow?.AccountId > 0 && workflow.CurrentStageId > 0 && workflow.Id > 0
                   ? WorkflowCommand.UpdateWorkflowAsync(workflow)
                   : Task.FromResult(default(Workflow));
    }

    /// <summary>
    /// Returns when the scheduler job is next due; DateTime.MaxValue means never, since the due
    /// check in ScheduleWorkflowAsync compares NextAttemptOnUtc with the current time. Stages
    /// waiting on an event actor and any unlisted trigger type get MaxValue.
    /// </summary>
    private static DateTime ScheduleNextExecutionTime(DateTime currentTimeUtc,
                                                      DateTime originalTimeUtc,
                                                      WorkflowDefinitionStage stage)
    {
        switch (stage.ExecutionTriggerType)
        {
            case WorkflowExecutionTriggerType.ByEventActor:
                return DateTime.MaxValue;

            // These trigger types are made due at once; no hour or day delay is applied here.
            case WorkflowExecutionTriggerType.Immediate:
            case WorkflowExecutionTriggerType.DelayedByHours:
            case WorkflowExecutionTriggerType.DelayedByDays:
            case WorkflowExecutionTriggerType.Controlled:
                return DateTime.UtcNow; //we will give it processed right away

            // The cycle check compares periods elapsed since ExecutionScheduleStartDateTime with
            // the cycle length. For example, with an interval of 6 and a length of 4, a start 24
            // hours ago gives 24 / 6 = 4, not above 4, so the next run is six hours on; a start 30
            // hours ago gives 5 and ends the schedule.
            case WorkflowExecutionTriggerType.HourlyScheduled:

                if (stage is { ExecutionScheduleCycleLength: > 0, ExecutionScheduleCyclePeriodInterval: > 0 })
                {
                    // calculate the new potential hourly time from here based on the stage definition
                    var hoursFromStartDate = currentTimeUtc > stage.ExecutionScheduleStartDateTime
                        ? currentTimeUtc
                        : stage.ExecutionScheduleStartDateTime;
                    // When the start date is still ahead, the later-of-two value above is the
                    // start date, so elapsed hours count as 0 and the schedule cannot end early.
                    var totalHoursBetween = hoursFromStartDate > currentTimeUtc
                        ? 0
                        : DateTimeUtils.TotalHoursBetween(currentTimeUtc, stage.ExecutionScheduleStartDateTime);
                    if ((totalHoursBetween / stage.ExecutionScheduleCyclePeriodInterval) >
                        stage.ExecutionScheduleCycleLength)
                    {
                        // this means we are reaching the end of the cycle, no further processing is to be executed
                        return DateTime.MaxValue;
                    }
                }

                // With a zero length or interval the cycle check is skipped; an interval of 0 then
                // makes the job due again immediately.
                return currentTimeUtc.AddHours(stage.ExecutionScheduleCyclePeriodInterval);

            // Same cycle check as the hourly case, with elapsed time counted by TotalDaysBetween.
            case WorkflowExecutionTriggerType.DailyScheduled:
                if (stage is { ExecutionScheduleCycleLength: > 0, ExecutionScheduleCyclePeriodInterval: > 0 })
                {
                    // calculate the new potential hourly time from here based on the stage definition
                    var daysFromStartDate = currentTimeUtc > stage.ExecutionScheduleStartDateTime
                        ? currentTimeUtc
                        : stage.ExecutionScheduleStartDateTime;
                    var totalDaysBetween = daysFromStartDate > currentTimeUtc
                        ? 0
                        : DateTimeUtils.TotalDaysBetween(currentTimeUtc, stage.ExecutionScheduleStartDateTime);
                    if ((totalDaysBetween / stage.ExecutionScheduleCyclePeriodInterval) >
                        stage.ExecutionScheduleCycleLength)
                    {
                        // this means we are reaching the end of the cycle, no further processing is to be executed
                        return DateTime.MaxValue;
                    }
                }

                return currentTimeUtc.AddDays(stage.ExecutionScheduleCyclePeriodInterval);

            // Same check in weeks; the step is the interval times 7 days, so an interval of 2
            // schedules 14 days ahead.
            case WorkflowExecutionTriggerType.WeeklyScheduled:
                if (stage is { ExecutionScheduleCycleLength: > 0, ExecutionScheduleCyclePeriodInterval: > 0 })
                {
                    // calculate the new potential hourly time from here based on the stage definition
                    var weeksFromStartDate = currentTimeUtc > stage.ExecutionScheduleStartDateTime
                        ? currentTimeUtc
                        : stage.ExecutionScheduleStartDateTime;
                    var totalWeeksBetween = weeksFromStartDate > currentTimeUtc
                        ? 0
                        : DateTimeUtils.TotalWeeksBetween(currentTimeUtc, stage.ExecutionScheduleStartDateTime);
                    if ((totalWeeksBetween / stage.ExecutionScheduleCyclePeriodInterval) >
                        stage.ExecutionScheduleCycleLength)
                    {
                        // this means we are reaching the end of the cycle, no further processing is to be executed
                        return DateTime.MaxValue;
                    }
                }

                return currentTimeUtc.AddDays(stage.ExecutionScheduleCyclePeriodInterval * 7);

            case WorkflowExecutionTriggerType.MonthlyScheduled:
                if (stage is { ExecutionScheduleCycleLength: > 0, ExecutionScheduleCyclePeriodInterval: > 0 })
                {
                    // calculate the new potential hourly time from here based on the stage definition
                    var monthsFromStartDate = currentTimeUtc > stage.ExecutionScheduleStartDateTime
                        ? currentTimeUtc
                        : stage.ExecutionScheduleStartDateTime;
                    var totalMonthsBetween = monthsFromStartDate > currentTimeUtc
                        ? 0
                        : DateTimeUtils.TotalMonthsBetween(currentTimeUtc, stage.ExecutionScheduleStartDateTime);
                    if ((totalMonthsBetween / stage.ExecutionScheduleCyclePeriodInterval) >
                        stage.ExecutionScheduleCycleLength)
                    {
                        // this means we are reaching the end of the cycle, no further processing is to be executed
                        return DateTime.MaxValue;
                    }
                }

                // AddMonths clamps to the last day of a shorter month, so a run on the 31st with
                // interval 1 lands on the next month's last day when that month has fewer days.
                return currentTimeUtc.AddMonths(stage.ExecutionScheduleCyclePeriodInterval);

            case WorkflowExecutionTriggerType.YearlyScheduled:
                if (stage is { ExecutionScheduleCycleLength: > 0, ExecutionScheduleCyclePeriodInterval: > 0 })
                {
                    // calculate the new potential hourly time from here based on the stage definition
                    var yearsFromStartDate = currentTimeUtc > stage.ExecutionScheduleStartDateTime
                        ? currentTimeUtc
                        : stage.ExecutionScheduleStartDateTime;
                    // Elapsed years are counted as whole twelve-month spans.
                    var totalYearsBetween = yearsFromStartDate > currentTimeUtc
                        ? 0
                        : DateTimeUtils.TotalMonthsBetween(currentTimeUtc, stage.ExecutionScheduleStartDateTime) / 12;
                    // For example, with interval 1 and length 2, a start 36 months ago gives 3
                    // years, above 2, so the schedule ends.
                    if ((totalYearsBetween / stage.ExecutionScheduleCyclePeriodInterval) >
                        stage.ExecutionScheduleCycleLength)
                    {
                        // this means we are reaching the end of the cycle, no further processing is to be executed
                        return DateTime.MaxValue;
                    }
                }

                return currentTimeUtc.AddYears(stage.ExecutionScheduleCyclePeriodInterval);

            default:
                return DateTime.MaxValue;
        }
    }
}
