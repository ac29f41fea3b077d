using TorroZo.Common.Workflows;

namespace TorroZo;

/// <summary>Queueing a job by its queue type (the client and its settings are in OeCore.Workflows.cs).</summary>
public partial class OeCore
{
    /// <summary>The exchange the queue-type jobs go through; each queue type is bound to it under its own name.</summary>
    public const string JobQueueExchangeName = "TorroZo.JobQueue";

    /// <summary>Publishes the payload to the queue of the type, as a job about the payload's own class.</summary>
    public bool QueueJob(JobQueueType queueType, object payload) => Publish(queueType, payload?.GetType().FullName, payload);

    /// <summary>Publishes the payload (an entity id or the entity) to the queue of the type, as a job about a T.</summary>
    public bool QueueJob<T>(JobQueueType queueType, object payload) => Publish(queueType, typeof(T).FullName, payload);

    private bool Publish(JobQueueType queueType, string dataFullClassName, object payload)
    {
        try
        {
            var job = new QueuedJob { QueueType = queueType, DataFullClassName = dataFullClassName, Data = payload, QueuedOnUtc = DateTime.UtcNow };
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
