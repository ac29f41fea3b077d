/*
 * A typed collection of Job entities over the shared base collection.
 */
namespace TorroZo.Common.Workflows;

public class JobCollection : BaseEntityCollection<Job>
{
}
