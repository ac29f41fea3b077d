/*
 * Static guards in front of WorkflowTransitionCommand. Each method checks its ids first and, when
 * they aren't positive, returns an empty collection, null or false without calling the data layer;
 * otherwise it forwards the call unchanged.
 */
using TorroZo.Common;
using TorroZo.Common.Workflows;
using TorroZo.Data.Workflows;
using System.Threading.Tasks;

namespace TorroZo
{
    public class WorkflowTransitionManager
    {
        #region Wrapper methods pointing to the data layer
    
        /// <summary>
        /// Lookup by definition, with optional from-stage and to-stage filters.
        /// </summary>
        public static Task<WorkflowTransitionCollection> GetTransitionsAsync(long definitionId,
                                                                             long? fromStageId,
                                                                             long? toStageId)
        {
            if (definitionId <= 0)
            {
                return Task.FromResult(new WorkflowTransitionCollection());
            }

            return WorkflowTransitionCommand.GetTransitionsAsync(definitionId, fromStageId, toStageId);
        }

        /// <summary>
        /// Lookup by account with optional filters. WorkflowManager uses it once with a trigger
        /// type and once with a from-stage.
        /// </summary>
        public static Task<WorkflowTransitionCollection> GetTransitionsAsync(long accountId,
            WorkflowExecutionTriggerType? triggerType = null,
            long? transitFromStageId = null,
            string entityFullClassName = null,
            long customEntityId = 0,
            long siteId = 0,
            long salesChannelId = 0
        )
        {
            if (accountId <= 0)
            {
                return Task.FromResult(new WorkflowTransitionCollection());
            }

            return WorkflowTransitionCommand.GetTransitionsAsync(accountId, triggerType,
                transitFromStageId,
                entityFullClassName,
                customEntityId,
                siteId,
                salesChannelId
            );
        }

        public static Task<WorkflowTransition> CreateNewTransitionAsync(WorkflowTransition trans)
        {
            // A transition needs at least one positive stage id. For example, from 0 and to 5
            // passes, while both at 0 returns null.
            if (!(trans?.TransitToStageId > 0 || trans?.TransitFromStageId > 0))
            {
                return Task.FromResult<WorkflowTransition>(null);
            }

            return WorkflowTransitionCommand.CreateNewTransitionAsync(trans);
        }

        public static Task<WorkflowTransition> UpdateTransitionAsync(WorkflowTransition trans)
        {
            // Updates also need a positive Id.
            if (trans == null || trans.Id <= 0 || (trans.TransitToStageId <= 0 && trans.TransitFromStageId <= 0))
            {
                return Task.FromResult<WorkflowTransition>(null);
            }

            return WorkflowTransitionCommand.UpdateTransitionAsync(trans);
        }

        /// <summary>
        /// An id of zero or less returns false without a delete.
        /// </summary>
        public static Task<bool> DeleteTransitionAsync(long transitionId)
        {
            if (transitionId <= 0)
            {
                return Task.FromResult(false);
            }

            return WorkflowTransitionCommand.DeleteTransitionAsync(transitionId);
        }

        #endregion
    }
}
