using TorroZo.Common.Workflows;

namespace TorroZo;

/// <summary>Queueing a job by its queue type (the client and its settings are in OeCore.Workflows.cs).</summary>
public partial class OeCore
{
    /// <summary>The exchange the queue-type jobs go through; each queue type is bound to it under its own name.</summary>
    public const string JobQueueExchangeName = "TorroZo.JobQueue";

    /// <summary>Queues the payload as a job about its declared type T (template helpers, couriers, orders).</summary>
    public bool QueueJob<T>(JobQueueType queueType, T messageHelper) => QueueJob<T>(queueType, (object)messageHelper);

    /// <summary>Publishes the payload (an entity id or the entity) to the queue of the type, as a job about a T.</summary>
    public bool QueueJob<T>(JobQueueType queueType, object payload)
    {
        try
        {
            var job = new QueuedJob { QueueType = queueType, DataFullClassName = typeof(T).FullName, Data = payload, QueuedOnUtc = DateTime.UtcNow };
            RabbitMq.PublishAsync(job, JobQueueExchangeName, queueType.ToString()).GetAwaiter().GetResult();
            return true;
        }
        catch (Exception e)
        {
            LogError($"Queueing {queueType} job failed: {e.Message}", e);
            return false;
        }
    }
}

/// <summary>The message of a queued job.</summary>
public class QueuedJob
{
    public JobQueueType QueueType { get; set; }
    public string DataFullClassName { get; set; }
    public object Data { get; set; }
    public DateTime QueuedOnUtc { get; set; }
}
