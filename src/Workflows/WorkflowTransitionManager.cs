/*
 * Guards the transition data calls: each method checks its ids and, when they are invalid, returns
 * an empty collection, a null transition or false without calling WorkflowTransitionCommand. The
 * account overload serves both lookups in WorkflowManager, one by trigger type with no source
 * stage and one by source stage with no trigger type.
 */
using System.Threading.Tasks;
using TorroZo.Common.Workflows;
using TorroZo.Data.Workflows;

namespace TorroZo.Core.Workflows;

public class WorkflowTransitionManager
{
    /// <summary>
    /// An empty collection rather than null for a non-positive definition id lets callers iterate
    /// the result directly.
    /// </summary>
    public static Task<WorkflowTransitionCollection>
        GetTransitionsAsync(long definitionId, long? fromStageId, long? toStageId)
    {
        return definitionId > 0
                   ? WorkflowTransitionCommand.GetTransitionsAsync(definitionId, fromStageId, toStageId, false)
                   : Task.FromResult(new WorkflowTransitionCollection());
    }

    /// <summary>
    /// Every filter is optional; only the account id is checked before the command runs.
    /// </summary>
    public static Task<WorkflowTransitionCollection>
        GetTransitionsAsync(long accountId
                          , WorkflowExecutionTriggerType? triggerType = default(WorkflowExecutionTriggerType?)
                          , long? transitFromStageId = default
                          , string entityFullClassName = default
                          , long customEntityId = 0
                          , long siteId = 0
                          , long salesChannelId = 0)
    {
        return accountId > 0
                   ? WorkflowTransitionCommand.GetTransitionsAsync(accountId, triggerType, transitFromStageId,
                                                                   entityFullClassName, customEntityId, siteId,
                                                                   salesChannelId, false)
                   : Task.FromResult(new WorkflowTransitionCollection());
    }

    /// <summary>
    /// Accepts a transition with only a target stage or only a source stage; a null transition, or
    /// one with neither, fails both checks and yields null.
    /// </summary>
    public static Task<WorkflowTransition> CreateNewTransitionAsync(WorkflowTransition trans)
    {
        return trans?.TransitToStageId > 0 || trans?.TransitFromStageId > 0
                   ? WorkflowTransitionCommand.CreateNewTransitionAsync(trans)
                   : Task.FromResult(default(WorkflowTransition));
    }

    /// <summary>
    /// Same stage rule as creation, plus a positive Id.
    /// </summary>
    public static Task<WorkflowTransition> UpdateTransitionAsync(WorkflowTransition trans)
    {
        return trans is not null && trans.Id > 0
                                 && (trans.TransitToStageId > 0 || trans.TransitFromStageId > 0)
                   ? WorkflowTransitionCommand.UpdateTransitionAsync(trans)
                   : Task.FromResult(default(WorkflowTransition));
    }

    /// <summary>
    /// A non-positive id returns false without calling the command.
    /// </summary>
    public static Task<bool> DeleteTransitionAsync(long transitionId)
    {
        return transitionId <= 0
                   ? Task.FromResult(false)
                   : WorkflowTransitionCommand.DeleteTransitionAsync(transitionId);
    }
}
