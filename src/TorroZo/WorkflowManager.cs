/*
 * Turns trigger events into stored workflow instances and moves them through their stages by
 * creating and running jobs. The immediate-workflow methods fetch the transitions for a trigger
 * and render each Liquid criteria script against the message variables. Each match becomes a new
 * workflow at the target stage, which ScheduleWorkflowAsync creates along with its scheduler job.
 * ScheduleWorkflowAsync locks that job and runs one job per task of the current stage. Once every
 * task has completed and the stage allows automatic progress, ProcessAvailableTransitionsAsync
 * advances the workflow, forking extra workflows for further matches or marking it completed.
 * ScheduleNextExecutionTime then sets when the job is next due, and the job and workflow are saved
 * with the lock released.
 */
using DotLiquid;
using TorroZo.Common.Jobs;
using TorroZo.Common.Workflows;
using TorroZo.Core.Jobs;
using TorroZo.Data.Workflows;
using System;
using System.Collections.Generic;
using System.Linq; 
using System.Threading.Tasks;

namespace TorroZo;
    /// <summary>
    /// Holds no state of its own; every workflow and job record is read and written through the
    /// managers and commands it calls.
    /// </summary>
    public static class WorkflowManager
    {
        /// <summary>
        /// Blocking wrapper over ProcessImmediateWorkflowAsync that unpacks the helper's fields.
        /// GenerateInput, given extraParameters, runs on the calling thread before the task starts
        /// and builds the variables the criteria are rendered against.
        /// </summary>
        public static void ProcessImmediateWorkflow(TorroZoMessageTemplateHelper messageHelper, Dictionary<string, TorroZoMessageVariable> extraParameters = null)
        {
            ProcessImmediateWorkflowAsync(messageHelper.OwnerAccountId, messageHelper.TriggerType, messageHelper.EntityFullClassName, messageHelper.CustomEntityId, messageHelper.OperatorUserId, messageHelper.SiteId, messageHelper.SalesChannelId, messageHelper.GenerateInput(extraParameters), messageHelper.SystemEntityRecordId, messageHelper.CustomEntityRecordId).Wait();
        }
         /// <summary>
         /// The whole body runs on a thread-pool task, and an account id of zero or less does
         /// nothing. Errors inside the try are logged and not rethrown, so a caller can't tell
         /// whether any workflow was started.
         /// </summary>
         public static async Task ProcessImmediateWorkflowAsync(long accountId, WorkflowExecutionTriggerType triggerType, string entityFullClassName = null, long customEntityId = 0, long operatorUserId = 0, long siteId = 0, long salesChannelId = 0, Dictionary<string, TorroZoMessageVariable> messageVariableInput = null, long systemEntityRecordId = 0, long customEntityRecordId = 0)
        {
            await Task.Run(async () =>
            {
                if (accountId > 0)
                {
                    try
                    {
                        // Transitions are narrowed by trigger type and the entity, site and sales
                        // channel scope. No from-stage is passed here, unlike in
                        // ProcessAvailableTransitionsAsync.
                        var transitions = await WorkflowTransitionManager.GetTransitionsAsync(accountId, triggerType, entityFullClassName: entityFullClassName, customEntityId: customEntityId, siteId: siteId, salesChannelId: salesChannelId);
                        if (transitions != null && transitions.Count() > 0)
                        {
                            foreach (var transition in transitions)
                            {
                                // Only transitions using the Liquid translator are evaluated; any
                                // other translator type is passed over without a match and without
                                // a log entry.
                                if (transition.CriteriaTranslatorType == WorkflowTransitionCriteriaTranslatorType.LiquidTemplateTranslator)
                                {
                                    var matchingResult = false;
                                    try
                                    {
                                        // A missing or empty script becomes the literal "false",
                                        // so such a transition renders false and never matches.
                                        var criteria = StringUtils.GetStringValueOrEmpty(transition.CriteriaScript, true);
                                        if (criteria.IsNullOrEmpty())
                                            criteria = "false";
                                        // The message variables are handed to Liquid as a Hash,
                                        // and the rendered text is read as a boolean that defaults
                                        // to false. For example, a script that renders "true" for
                                        // the given variables starts a workflow, while any text
                                        // that doesn't read as true leaves matchingResult false.
                                        matchingResult = BooleanUtils.GetBooleanValueFromObject(Template.Parse(criteria).Render(Hash.FromDictionary((Dictionary<string, object>)messageVariableInput.GetDictionaryObject())), false);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A parse or render failure leaves matchingResult false,
                                        // so this transition is skipped while the loop goes on to
                                        // the next one.
                                        OE.LogError(OE.Presets.LogEventIds.Workflow.GENERAL_WORKFLOW_TRANSITION_ERROR,
                                                    ex, "Failed parsing the transition criteria - it should always return only true or false");
                                    }

                                    try
                                    {
                                        if (matchingResult)
                                        {
                                            if (transition.ToStageExecutionTriggerType == WorkflowExecutionTriggerType.OnAnotherWorkflowStageComplete)
                                            {
                                                var prevStageJobs = await JobManager.GetJobsAsync(
                                                    targetWorkflowDefinitionId: transition.WorkflowDefinitionId,
                                                    targetStageId: transition.TransitToStageId,
                                                    targetSystemEntityRecordId: systemEntityRecordId,
                                                    targetCustomEntityId: customEntityRecordId
                                                );

                                                // if prev stage already succeeded/scheduled to execute, skip this transition
                                                if (prevStageJobs?.Count > 0)
                                                    continue;
                                            }

                                            // The new workflow starts at the transition's target
                                            // stage and stores the serialized input as its stage
                                            // input, which later stages deserialize again. Its Id
                                            // is left unset, so ScheduleWorkflowAsync inserts it
                                            // rather than looking up an existing scheduler job.
                                            var newWorkflow = new Workflow()
                                            {
                                                AccountId = transition.AccountId,
                                                WorkflowDefinitionId = transition.WorkflowDefinitionId,
                                                CreatedOnUtc = DateTime.UtcNow,
                                                CurrentStageId = transition.TransitToStageId,
                                                CurrentStageJsonInput = messageVariableInput.JsonSerialize(),
                                                LastUpdatedOnUtc = DateTime.UtcNow,
                                                Status = EntityStatus.Active,
                                                AssociatedUserId = operatorUserId,
                                                SystemEntityRecordId = systemEntityRecordId,
                                                CustomEntityRecordId = customEntityRecordId,
                                                CurrentStageStartedOnUtc = DateTime.UtcNow
                                            };

                                            // Awaited inside the loop, so each matched workflow is
                                            // created and given its first run before the next
                                            // transition is evaluated.
                                            await ScheduleWorkflowAsync(newWorkflow);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure while scheduling one transition is logged and
                                        // the loop continues with the remaining transitions.
                                        OE.LogError(OE.Presets.LogEventIds.Workflow.GENERAL_WORKFLOW_SCHEDULER_ERROR,
                                                    ex, "Failed processing a new workflow");
                                    }
                                }
                            }
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers failures in fetching the transitions; the exception message
                        // itself is used as the log text.
                        OE.LogError(ex.Message, ex);
                    }
                }
            });
        }

        /// <summary>
        /// Serves both new workflows (Id of zero or less) and existing ones, and returns without
        /// doing anything for a null workflow or an account id of zero or less.
        /// </summary>
        public static async Task ScheduleWorkflowAsync(Workflow existingOrNewWorkflow)
        {
            if (existingOrNewWorkflow == null || existingOrNewWorkflow.AccountId <= 0)
            {
                return;
            }

            Job workflowSchedulerJob = null;
            // create a new workflow if the workflow has no valid id else query to find the existing scheduler job
            if (existingOrNewWorkflow.Id <= 0)
            {
                // CreateNewWorkflowAsync returns null when the account or current stage id isn't
                // positive. In that case no scheduler job is made, the gate below fails, and
                // nothing runs or is saved.
                existingOrNewWorkflow = await CreateNewWorkflowAsync(existingOrNewWorkflow);
                if (existingOrNewWorkflow?.Id > 0)
                {
                    // create a new scheduler job for the newly created workflow
                    workflowSchedulerJob = await JobManager.CreateNewJobAsync(new()
                    {
                        AccountId = existingOrNewWorkflow.AccountId,
                        AttemptedByWorkflowTaskId = 0,
                        Status = EntityStatus.Active,
                        JobStatus = JobStatus.Scheduled,
                        CreatedOnUtc = DateTime.UtcNow,
                        LastAttemptedOnUtc = DateTime.UtcNow,
                        NextAttemptOnUtc = DateTime.UtcNow,
                        TotalAttempts = 0,
                        AttemptedByUserId = existingOrNewWorkflow.AssociatedUserId,
                        JobType = JobType.ExecuteAutomatedWorkflows,
                        AttemptedByWorkflowId = existingOrNewWorkflow.Id
                    });
                }
            }
            else
            {
                // query to find the running job for the workflow.
                workflowSchedulerJob = await JobManager.GetWorkflowSchedulerJobAsync(existingOrNewWorkflow.Id);
            }

            // The job must exist, be neither completed nor cancelled, have an active workflow and
            // current stage, be due, and not be locked by another run. A new job passes because
            // its NextAttemptOnUtc was set to the creation time. A job rescheduled to
            // DateTime.MaxValue never passes again.
            if (workflowSchedulerJob?.Id > 0 &&
                workflowSchedulerJob.JobStatus != JobStatus.Completed &&
                workflowSchedulerJob.JobStatus != JobStatus.Cancelled &&
                workflowSchedulerJob.WorkflowStatus == EntityStatus.Active &&
                workflowSchedulerJob.CurrentWorkflowStageStatus == EntityStatus.Active &&
                workflowSchedulerJob.NextAttemptOnUtc <= DateTime.UtcNow &&
                !workflowSchedulerJob.IsLocked)
            {
                // mark this workflow to be running only
                workflowSchedulerJob.JobStatus = JobStatus.Running;
                workflowSchedulerJob.LastAttemptedOnUtc = DateTime.UtcNow;
                workflowSchedulerJob.IsLocked = true; // the details of this job will be updated further to perform actual execution. so we lock it here and unlock after all being done
                
                // The saved copy replaces the local job. Tasks run only if it comes back with an
                // id and still locked; otherwise the workflow is still saved below.
                workflowSchedulerJob = await JobManager.UpdateJobAsync(workflowSchedulerJob);

                // if this workflow is successfully update to a running to be able to get locked and further execute this workflow
                if (workflowSchedulerJob?.Id > 0 &&
                    workflowSchedulerJob.IsLocked)
                {
                    try
                    {
                        // The stage supplies the ManualProgressToNextStage flag and the trigger
                        // settings that ScheduleNextExecutionTime uses.
                        var stage = await WorkflowDefinitionStageManager.GetWorkflowStageAsync(
                            existingOrNewWorkflow.CurrentStageId 
                        );
 
                        // Fetches the task definitions of the workflow's current stage, with the
                        // first two filters passed as zero.
                        var stageTasks = await WorkflowDefinitionTaskManager.GetDefinitionTasksAsync(0, 0,
                                                                                   existingOrNewWorkflow.CurrentStageId);

                        // process tasks created by the job owner
                        var completedCurrentStageTasks = new List<long>();
                        // A null task list skips all processing and leaves NextAttemptOnUtc
                        // unchanged. An empty list makes the completion check 0 == 0 true, so a
                        // stage with no tasks moves straight on to its transitions.
                        if (stageTasks?.Count >= 0)
                        {
                            // If the stage can't be loaded, no tasks run and the job keeps its
                            // current next attempt time.
                            if (stage?.Id > 0)
                            {
                                foreach (var task in stageTasks)
                                {
                                    // An existing job for this task and workflow is reused, so a
                                    // task that didn't finish on an earlier run is retried on the
                                    // same job and not duplicated.
                                    var stageTaskJob = await JobManager.GetWorkflowTaskJobAsync(task.Id, existingOrNewWorkflow.Id);

                                    if (stageTaskJob == null || stageTaskJob.Id <= 0)
                                    {
                                        stageTaskJob = await JobManager.CreateNewJobAsync(new()
                                        {
                                            AccountId = existingOrNewWorkflow.AccountId,
                                            AttemptedByWorkflowTaskId = task.Id,
                                            Status = EntityStatus.Active,
                                            JobStatus = JobStatus.Scheduled,
                                            CreatedOnUtc = DateTime.UtcNow,
                                            LastAttemptedOnUtc = DateTime.UtcNow,
                                            NextAttemptOnUtc = DateTime.UtcNow,
                                            TotalAttempts = 0,
                                            AttemptedByUserId = existingOrNewWorkflow.AssociatedUserId,
                                            JobType = task.TaskType.ToJobType(),
                                            AttemptedByWorkflowId = existingOrNewWorkflow.Id
                                        });
                                    }
                                    // The stage input is rebuilt from the stored JSON for each
                                    // task, and the job returned by ProcessJobAsync replaces the
                                    // local one so its new status can be checked.
                                    stageTaskJob = await JobManager.ProcessJobAsync(stageTaskJob, TorroZoMessageVariableExtensions.GetMessageVariableDictionaryObject(existingOrNewWorkflow.CurrentStageJsonInput));

                                    // Only completed jobs tied to a task count toward progress.
                                    // For example, with three tasks and two completed, 2 != 3, so
                                    // the stage stays put and the job is rescheduled.
                                    if (stageTaskJob.JobStatus == JobStatus.Completed && stageTaskJob.AttemptedByWorkflowTaskId > 0)
                                    {
                                        completedCurrentStageTasks.Add(stageTaskJob.AttemptedByWorkflowTaskId);
                                    }
                                }

                                // 1. If all tasks are completed
                                // 2. The next stage doesn't manually progress
                                if (completedCurrentStageTasks.Count == stageTasks?.Count && 
                                    !stage.ManualProgressToNextStage)
                                {
                                    // if all tasks are successfully completed, mark this stage as completed
                                    // and query to find available transitions 
                                    await ProcessAvailableTransitionsAsync(existingOrNewWorkflow, workflowSchedulerJob);
                                }

                                // ProcessAvailableTransitionsAsync marks the job Completed when no
                                // outgoing transition exists, and then no next time is set.
                                // Otherwise the next time is computed from the stage the workflow
                                // is now on, which is fetched again if transitions moved it.
                                if (workflowSchedulerJob.JobStatus != JobStatus.Cancelled &&
                                    workflowSchedulerJob.JobStatus != JobStatus.Completed)
                                    workflowSchedulerJob.NextAttemptOnUtc = ScheduleNextExecutionTime(DateTime.UtcNow,
                                                                                        existingOrNewWorkflow.CurrentStageStartedOnUtc,
                                                                                        stage.Id == existingOrNewWorkflow.CurrentStageId ? stage : await WorkflowDefinitionStageManager.GetWorkflowStageAsync(existingOrNewWorkflow.CurrentStageId));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from stage or task processing are logged, and control still
                        // reaches the unlock below, so a failed run doesn't leave the job locked.
                        OE.LogError(OE.Presets.LogEventIds.Workflow.GENERAL_WORKFLOW_SCHEDULER_ERROR,
                                    ex, "Processing a workflow failed unexpectedly.");
                    }
                    // Unlocking and saving here also persists the status and NextAttemptOnUtc set
                    // above, so the next due run can pass the gate.
                    workflowSchedulerJob.IsLocked = false;
                    await JobManager.UpdateJobAsync(workflowSchedulerJob);
                }
                // This saves stage and status changes made to the same workflow object by
                // ProcessAvailableTransitionsAsync, including the Completed status.
                existingOrNewWorkflow.LastUpdatedOnUtc = DateTime.UtcNow;
                existingOrNewWorkflow = await UpdateWorkflowAsync(existingOrNewWorkflow);
            }
        }

        /// <summary>
        /// Evaluates the transitions leading out of the current stage. The first match moves this
        /// workflow to its target stage and runs that stage's tasks, recursing while stages keep
        /// completing. Each later match forks a separate workflow. With no outgoing transitions,
        /// the job and workflow are marked completed.
        /// </summary>
        private static async Task ProcessAvailableTransitionsAsync(Workflow existingOrNewWorkflow, Job workflowSchedulerJob)
        {
            // Transitions are selected by the current stage as their from-stage and by the
            // workflow's entity, site and sales channel scope, with no trigger type.
            var availableTransitions = await WorkflowTransitionManager.GetTransitionsAsync(
                                   existingOrNewWorkflow.AccountId,
                                   transitFromStageId: existingOrNewWorkflow.CurrentStageId,
                                   entityFullClassName: existingOrNewWorkflow.TargetSystemEntityFullClassName,
                                   customEntityId: existingOrNewWorkflow.TargetCustomEntityId,
                                   siteId: existingOrNewWorkflow.SiteId,
                                   salesChannelId: existingOrNewWorkflow.SalesChannelId);

            if (availableTransitions?.Count > 0)
            {
                var matchedTransitionCount = 0;
                foreach (var availableTransition in availableTransitions)
                {
                    // Transitions with other translator types neither count as matches nor move
                    // the workflow.
                    if (availableTransition.CriteriaTranslatorType == WorkflowTransitionCriteriaTranslatorType.LiquidTemplateTranslator)
                    {
                        var criteriaVariables = new Hash();
                        // The variables are rebuilt from the stored JSON for each transition.
                        // Entries without a type name are left out, so criteria that refer to them
                        // see nothing. Each other entry is converted to the type named by
                        // DataFullClassName. A name that Type.GetType can't resolve yields null,
                        // which makes Convert.ChangeType throw.
                        var stageInput = existingOrNewWorkflow.CurrentStageJsonInput.JsonDeserialize<Dictionary<string, TorroZoMessageVariable>>();
                        if (stageInput?.Count > 0)
                        {
                            foreach (var variable in stageInput)
                            {
                                if (variable.Value != null && variable.Value.DataFullClassName.IsNotNullOrEmpty())
                                {
                                    criteriaVariables.Add(variable.Value.VariableName,
                                                          Convert.ChangeType(variable.Value.Data, Type.GetType(variable.Value.DataFullClassName)));
                                }
                            }
                        }

                        // Unlike the entry path, an empty script gets no "false" default, and
                        // parse or render errors aren't caught here. They reach
                        // ScheduleWorkflowAsync's catch, which stops processing the remaining
                        // transitions.
                        if (BooleanUtils.GetBooleanValueFromObject(Template.Parse(availableTransition.CriteriaScript).Render(Hash.FromDictionary(criteriaVariables)), false))
                        {
                            // Matches are counted in the order the transitions are returned. For
                            // example, with three matches the first advances this workflow and the
                            // second and third each start a new workflow at their own target
                            // stage.
                            matchedTransitionCount++;

                            // This is the same object as existingOrNewWorkflow, not a copy, so the
                            // stage change below is also seen by the caller, which saves the
                            // workflow again afterwards.
                            Workflow currentOperatingWorkflow = existingOrNewWorkflow;

                            if (matchedTransitionCount == 1)
                            {
                                currentOperatingWorkflow.CurrentStageId = availableTransition.TransitToStageId;
                                currentOperatingWorkflow.LastUpdatedOnUtc = DateTime.UtcNow;
                                currentOperatingWorkflow.CurrentStageStartedOnUtc = DateTime.UtcNow;
                                // The stage change is saved before the new stage's tasks run, and
                                // the returned record replaces the alias.
                                currentOperatingWorkflow = await UpdateWorkflowAsync(currentOperatingWorkflow);
                            // process all tasks for the new wf stage and update job status OR move to next stage if the curr stage is the last
                            var newStage = await WorkflowDefinitionStageManager.GetWorkflowStageAsync(
                                   currentOperatingWorkflow.CurrentStageId
                               );

                            // Fetches the task definitions of the stage the workflow has just
                            // moved to.
                            var newStageTasks = await WorkflowDefinitionTaskManager.GetDefinitionTasksAsync(0, 0,
                                                                                       currentOperatingWorkflow.CurrentStageId);

                            // process tasks created by the job owner
                            var completedCurrentStageTasks = new List<long>();

                            // maintain the same wf but progress in stages
                            if (newStage?.Id == currentOperatingWorkflow.CurrentStageId)
                            {
                                // As in ScheduleWorkflowAsync, an empty task list counts as all
                                // tasks completed and goes straight on to the next transitions.
                                if (newStageTasks?.Count >= 0)
                                {
                                    foreach (var task in newStageTasks)
                                    {

                                        // Task jobs are looked up against the original workflow
                                        // id, which is the same workflow on this first-match path.
                                        var newStageTaskJob = await JobManager.GetWorkflowTaskJobAsync(task.Id, existingOrNewWorkflow.Id);

                                        if (newStageTaskJob == null || newStageTaskJob.Id <= 0)
                                        {
                                            newStageTaskJob = await JobManager.CreateNewJobAsync(new()
                                            {
                                                AccountId = existingOrNewWorkflow.AccountId,
                                                AttemptedByWorkflowTaskId = task.Id,
                                                Status = EntityStatus.Active,
                                                JobStatus = JobStatus.Scheduled,
                                                CreatedOnUtc = DateTime.UtcNow,
                                                LastAttemptedOnUtc = DateTime.UtcNow,
                                                NextAttemptOnUtc = DateTime.UtcNow,
                                                TotalAttempts = 0,
                                                AttemptedByUserId = existingOrNewWorkflow.AssociatedUserId,
                                                JobType = task.TaskType.ToJobType(),
                                                AttemptedByWorkflowId = existingOrNewWorkflow.Id
                                            });
                                        }

                                        // Here the stage input is deserialized straight from JSON
                                        // into the variable dictionary before the job runs.
                                        newStageTaskJob = await JobManager.ProcessJobAsync(newStageTaskJob,
                                                                                           currentOperatingWorkflow.CurrentStageJsonInput.JsonDeserialize<Dictionary<string, TorroZoMessageVariable>>());

                                        if (newStageTaskJob.JobStatus == JobStatus.Completed && newStageTaskJob.AttemptedByWorkflowTaskId > 0)
                                        {
                                            completedCurrentStageTasks.Add(newStageTaskJob.AttemptedByWorkflowTaskId);
                                        }
                                    }

                                    // if all tasks are successfully completed, 
                                    // 1. mark this stage as completed
                                    // 2. query to find available transitions 
                                    if (completedCurrentStageTasks.Count == newStageTasks?.Count && 
                                        !newStage.ManualProgressToNextStage)
                                    {
                                        // The recursion chains through stages whose tasks all
                                        // complete at once. It stops at a stage with unfinished
                                        // tasks, a stage needing manual progress, or one with no
                                        // outgoing transitions, where the job and workflow are
                                        // marked completed.
                                        await ProcessAvailableTransitionsAsync(existingOrNewWorkflow, workflowSchedulerJob);
                                    }

                                    // The caller recomputes NextAttemptOnUtc after this returns,
                                    // using the same rule, so the assignment made last is the one
                                    // saved.
                                    if (workflowSchedulerJob.JobStatus != JobStatus.Cancelled &&
                                        workflowSchedulerJob.JobStatus != JobStatus.Completed)
                                        workflowSchedulerJob.NextAttemptOnUtc = ScheduleNextExecutionTime(DateTime.UtcNow,
                                                                                        existingOrNewWorkflow.CurrentStageStartedOnUtc,
                                                                                        newStage.Id == existingOrNewWorkflow.CurrentStageId ? newStage : await WorkflowDefinitionStageManager.GetWorkflowStageAsync(existingOrNewWorkflow.CurrentStageId));
                                }
                            }
                            }
                            else
                            {

                                // create a new ongoing wf from the 2nd match of the transition and onwards
                                currentOperatingWorkflow = new()
                                {
                                    AccountId = existingOrNewWorkflow.AccountId,
                                    CreatedOnUtc = DateTime.UtcNow,
                                    CurrentStageId = availableTransition.TransitToStageId,
                                    CurrentStageJsonInput = existingOrNewWorkflow.CurrentStageJsonInput,
                                    LastUpdatedOnUtc = DateTime.UtcNow,
                                    Status = EntityStatus.Active,
                                    AssociatedUserId = existingOrNewWorkflow.AssociatedUserId,
                                    SystemEntityRecordId = existingOrNewWorkflow.SystemEntityRecordId,
                                    CustomEntityRecordId = existingOrNewWorkflow.CustomEntityRecordId,
                                    WorkflowDefinitionId = existingOrNewWorkflow.WorkflowDefinitionId
                                };

                                // The fork copies the stage input, user, record ids and
                                // definition, but gets no Id, so the recursive call creates it
                                // with its own scheduler job and runs it straight away, since that
                                // job is due immediately.
                                await ScheduleWorkflowAsync(currentOperatingWorkflow);
                            }
                        }

                    }
                }
            }
            else
            {
                // Reached when the lookup returns null or an empty collection. Neither change is
                // saved here; the caller saves the job and the workflow.
                workflowSchedulerJob.JobStatus = JobStatus.Completed;
                existingOrNewWorkflow.Status = EntityStatus.Completed;
            }
        }

        #region wrapper for command methods

        /// <summary>
        /// Inserts only when the account and current stage ids are positive; otherwise it returns
        /// null, which ScheduleWorkflowAsync treats as nothing to schedule.
        /// </summary>
        public static Task<Workflow> CreateNewWorkflowAsync(Workflow newWorkflow)
        {
            if (newWorkflow?.AccountId > 0 &&
                newWorkflow.CurrentStageId > 0)
            {
                return WorkflowCommand.CreateNewWorkflowAsync(newWorkflow);
            }

            return Task.FromResult<Workflow>(null);
        }

        /// <summary>
        /// Updates also need a positive Id. Otherwise the result is null, and the data layer isn't
        /// called.
        /// </summary>
        public static Task<Workflow> UpdateWorkflowAsync(Workflow workflow)
        {
            if (workflow?.AccountId > 0 &&
                workflow.CurrentStageId > 0 &&
                workflow.Id > 0)
            {
                return WorkflowCommand.UpdateWorkflowAsync(workflow);
            }

            return Task.FromResult<Workflow>(null);
        }

        #endregion

        /// <summary>
        /// Returns when the scheduler job is next due. DateTime.MaxValue means never, because the
        /// gate in ScheduleWorkflowAsync requires NextAttemptOnUtc to be at or before now.
        /// </summary>
        private static DateTime ScheduleNextExecutionTime(DateTime currentTimeUtc, DateTime originalTimeUtc, WorkflowDefinitionStage stage)
        {
            switch (stage.ExecutionTriggerType)
            {
                // A manually triggered stage is never rerun on a schedule.
                case WorkflowExecutionTriggerType.ManualTrigger:
                    return DateTime.MaxValue;
                // Event-driven stages are due again immediately, so each later
                // ScheduleWorkflowAsync call for the workflow passes the time check.
                case WorkflowExecutionTriggerType.OnSystemEntityCreated:
                case WorkflowExecutionTriggerType.OnSiteUpdated:
                case WorkflowExecutionTriggerType.OnSalesChannelUpdated:
                case WorkflowExecutionTriggerType.OnAnotherWorkflowStageComplete:
                    return DateTime.UtcNow;
                // Say the helper reports 10 hours since the schedule start and the interval is 2.
                // The count is then 10 / 2 = 5, which exceeds a cycle length of 3, so MaxValue is
                // returned. With a length of 6 the next time would be now plus 2 hours.
                case WorkflowExecutionTriggerType.ScheduledExecutionInHours:
                    // check if the stage has a limit to the number of executions
                    if (stage.ExecutionScheduleCycleLength > 0 &&
                        stage.ExecutionScheduleCyclePeriodInterval > 0)
                    {
                        // referenceTime is the later of now and the schedule start. When the start
                        // lies in the future, the elapsed count is taken as zero, so the limit
                        // can't end the schedule before it begins.
                        var referenceTime = currentTimeUtc > stage.ExecutionScheduleStartDateTime ? currentTimeUtc : stage.ExecutionScheduleStartDateTime;

                        var totalExecutions = (referenceTime > currentTimeUtc ? 0 : currentTimeUtc.TotalHoursBetween(stage.ExecutionScheduleStartDateTime)) / stage.ExecutionScheduleCyclePeriodInterval;
                        if (totalExecutions > stage.ExecutionScheduleCycleLength)
                        {
                            return DateTime.MaxValue;
                        }
                    }
                    // A cycle length or interval of zero skips the limit check. With an interval
                    // of zero, the result is now itself, so the job is due again at once.
                    return currentTimeUtc.AddHours(stage.ExecutionScheduleCyclePeriodInterval);
                // The days case follows the hours case. For example, 30 elapsed days with an
                // interval of 7 gives a count of 30 / 7, compared against the cycle length.
                case WorkflowExecutionTriggerType.ScheduledExecutionInDays:
                    // check if the stage has a limit to the number of executions
                    if (stage.ExecutionScheduleCycleLength > 0 &&
                        stage.ExecutionScheduleCyclePeriodInterval > 0)
                    {
                        var referenceTime = currentTimeUtc > stage.ExecutionScheduleStartDateTime ? currentTimeUtc : stage.ExecutionScheduleStartDateTime;

                        var totalExecutions = (referenceTime > currentTimeUtc ? 0 : currentTimeUtc.TotalDaysBetween(stage.ExecutionScheduleStartDateTime)) / stage.ExecutionScheduleCyclePeriodInterval;
                        if (totalExecutions > stage.ExecutionScheduleCycleLength)
                        {
                            return DateTime.MaxValue;
                        }
                    }
                    // Adds the interval in whole days to now, not to the schedule start.
                    return currentTimeUtc.AddDays(stage.ExecutionScheduleCyclePeriodInterval);
                // Weeks use the helper's elapsed-week count for the limit, and the next time is
                // the interval times seven days ahead.
                case WorkflowExecutionTriggerType.ScheduledExecutionInWeeks:
                    if (stage.ExecutionScheduleCycleLength > 0 &&
                        stage.ExecutionScheduleCyclePeriodInterval > 0)
                    {
                        var referenceTime = currentTimeUtc > stage.ExecutionScheduleStartDateTime ? currentTimeUtc : stage.ExecutionScheduleStartDateTime;

                        var totalExecutions = (referenceTime > currentTimeUtc ? 0 : currentTimeUtc.TotalWeeksBetween(stage.ExecutionScheduleStartDateTime)) / stage.ExecutionScheduleCyclePeriodInterval;
                        if (totalExecutions > stage.ExecutionScheduleCycleLength)
                        {
                            return DateTime.MaxValue;
                        }
                    }
                    return currentTimeUtc.AddDays(stage.ExecutionScheduleCyclePeriodInterval * 7);
                // The months case counts elapsed months, as reported by the helper, against the
                // cycle length.
                case WorkflowExecutionTriggerType.ScheduledExecutionInMonths:
                    if (stage.ExecutionScheduleCycleLength > 0 &&
                        stage.ExecutionScheduleCyclePeriodInterval > 0)
                    {
                        var referenceTime = currentTimeUtc > stage.ExecutionScheduleStartDateTime ? currentTimeUtc : stage.ExecutionScheduleStartDateTime;

                        var totalExecutions = (referenceTime > currentTimeUtc ? 0 : currentTimeUtc.TotalMonthsBetween(stage.ExecutionScheduleStartDateTime)) / stage.ExecutionScheduleCyclePeriodInterval;
                        if (totalExecutions > stage.ExecutionScheduleCycleLength)
                        {
                            return DateTime.MaxValue;
                        }
                    }
                    // DateTime.AddMonths clamps to the end of a shorter month, so January 31 plus
                    // one month lands on the last day of February.
                    return currentTimeUtc.AddMonths(stage.ExecutionScheduleCyclePeriodInterval);
                // The years case reuses the month count, so an elapsed span shorter than twelve
                // months counts as zero years.
                case WorkflowExecutionTriggerType.ScheduledExecutionInYears:
                    if (stage.ExecutionScheduleCycleLength > 0 &&
                        stage.ExecutionScheduleCyclePeriodInterval > 0)
                    {
                        var referenceTime = currentTimeUtc > stage.ExecutionScheduleStartDateTime ? currentTimeUtc : stage.ExecutionScheduleStartDateTime;

                        // Elapsed years are counted as whole twelve-month spans.
                        var totalExecutions = (referenceTime > currentTimeUtc ? 0 : currentTimeUtc.TotalMonthsBetween(stage.ExecutionScheduleStartDateTime) / 12) / stage.ExecutionScheduleCyclePeriodInterval;
                        if (totalExecutions > stage.ExecutionScheduleCycleLength)
                        {
                            return DateTime.MaxValue;
                        }
                    }
                    // DateTime.AddYears moves February 29 to February 28 when the target year
                    // isn't a leap year.
                    return currentTimeUtc.AddYears(stage.ExecutionScheduleCyclePeriodInterval);
                // Any other trigger type stops scheduling, just like a manual trigger.
                default:
                    return DateTime.MaxValue;
            }
        }
    }
