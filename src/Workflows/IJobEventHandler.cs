/*
 * Contract with a single parameterless Handle method, implemented by the job handler host.
 */
namespace TorroZo.Core.Workflows;

public interface IJobEventHandler
{
    void Handle();
}
