/*
 * Checks workflow definition arguments and forwards valid calls to WorkflowDefinitionCommand.
 * Invalid input never reaches the data layer: reads and writes return null, a list request returns
 * an empty collection, and a delete returns false. Creation needs only a positive AccountId, while
 * an update also needs a positive Id.
 */
using System.Threading.Tasks;
using TorroZo.Common.Workflows;
using TorroZo.Data.Workflows;

namespace TorroZo.Core.Workflows;

public class WorkflowDefinitionManager
{
    public static Task<WorkflowDefinition> CreateDefinitionAsync(WorkflowDefinition newDef)
    {
        if (newDef?.AccountId > 0)
        {
            return WorkflowDefinitionCommand.CreateDefinitionAsync(newDef);
        }

        return Task.FromResult((WorkflowDefinition)null);
    }

    public static Task<WorkflowDefinition> GetDefinitionAsync(long definitionId)
    {
        if (definitionId <= 0)
        {
            return Task.FromResult((WorkflowDefinition)null);
        }

        return WorkflowDefinitionCommand.GetDefinitionAsync(definitionId, false);
    }

    public static Task<WorkflowDefinitionCollection> GetDefinitionsAsync(int pageIndex, int pageSize,
        long accountId,
        EntityStatus? status = null)
    {
        if (accountId > 0)
        {
            // Page index and size are passed through unchecked; only the account id is validated.
            return WorkflowDefinitionCommand.GetDefinitionsAsync(pageIndex, pageSize, accountId, status, false);
        }

        return Task.FromResult(new WorkflowDefinitionCollection());
    }

    public static Task<bool> DeleteWorkflowDefinitionAsync(long definitionId)
    {
        if (definitionId > 0)
        {
            return WorkflowDefinitionCommand.DeleteWorkflowDefinitionAsync(definitionId);
        }

        return Task.FromResult(false);
    }

    public static Task<WorkflowDefinition> UpdateDefinitionAsync(WorkflowDefinition updateDef)
    {
        if (updateDef != null && updateDef.Id > 0 && updateDef.AccountId > 0)
        {
            return WorkflowDefinitionCommand.UpdateDefinitionAsync(updateDef);
        }

        return Task.FromResult((WorkflowDefinition)null);
    }
}
