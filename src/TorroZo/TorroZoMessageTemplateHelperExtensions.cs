/*
 * Lets any template helper be handed to the workflow manager's immediate processing, with optional
 * extra variables, through an extension call.
 */
using TorroZo.Core.Workflows;

namespace TorroZo;

public static class TorroZoMessageTemplateHelperExtensions
{
    public static void ProcessImmediateWorkflow(this TorroZoMessageTemplateHelper helper,
        Dictionary<string, TorroZoMessageVariable> extraParameters = null)
    {
        WorkflowManager.ProcessImmediateWorkflow(helper, extraParameters);
    }
}
