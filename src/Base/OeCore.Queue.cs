using TorroZo.Common.Workflows;

namespace TorroZo;

/// <summary>The job queues: RabbitMQ settings, the client, and QueueJob.</summary>
public partial class OeCore
{
    private RabbitMq _rabbitMq;

    public string RabbitMqHostName { get; set; } = "localhost";
    public int RabbitMqPort { get; set; } = 5672;
    public string RabbitMqUserName { get; set; } = "guest";
    public string RabbitMqPassword { get; set; } = "guest";
    public string RabbitMqVirtualHost { get; set; } = "/";

    public RabbitMq RabbitMq
    {
        get => _rabbitMq ??= new RabbitMq(RabbitMqHostName, RabbitMqPort, RabbitMqUserName, RabbitMqPassword, RabbitMqVirtualHost);
        set => _rabbitMq = value;
    }

    /// <summary>Publishes the payload to the queue of the type, as a job about the payload's own class.</summary>
    public bool QueueJob(JobQueueType queueType, object payload) => Publish(queueType, payload?.GetType().FullName, payload);

    /// <summary>Publishes the payload (an entity id or the entity) to the queue of the type, as a job about a T.</summary>
    public bool QueueJob<T>(JobQueueType queueType, object payload) => Publish(queueType, typeof(T).FullName, payload);

    private bool Publish(JobQueueType queueType, string dataFullClassName, object payload)
    {
        try
        {
            var job = new QueuedJob { QueueType = queueType, DataFullClassName = dataFullClassName, Data = payload, QueuedOnUtc = DateTime.UtcNow };
            RabbitMq.PublishAsync(queueType.ToString(), job.JsonSerialize()).GetAwaiter().GetResult();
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
