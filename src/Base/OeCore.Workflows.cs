using TorroZo.Common.Workflows;

namespace TorroZo;

public partial class OeCore
{
    private RabbitMq _rabbitMq;

    /// <summary>AMQP uri of the RabbitMQ broker, e.g. amqp://guest:guest@127.0.0.1:5672/.</summary>
    public string RabbitMqUri { get; set; }

    /// <summary>The broker connection, opened at first use.</summary>
    [Newtonsoft.Json.JsonIgnore] public RabbitMq RabbitMq => _rabbitMq ??= new RabbitMq(RabbitMqUri);

    /// <summary>The queue of an event type: its name, with "_Retry" or "_Scheduled" for those queues.</summary>
    public string GetMessageQueueName<T>(bool retry = false, bool scheduled = false) =>
        typeof(T).Name + (retry ? "_Retry" : "") + (scheduled ? "_Scheduled" : "");

    public string GetMessageQueueExchangeName<T>() => $"TorroZo.{typeof(T).Name}";

    /// <summary>Publishes the event to its queue; one due later waits until then and arrives on its "_Scheduled" queue.</summary>
    public void QueueJob<T>(T message)
    {
        var due = message switch
        {
            IWorkflowEvent e => e.ScheduledNextRunOnUtc,
            WorkflowJobEvent e => e.ScheduledNextRunOnUtc,
            _ => default
        };
        var delay = due.IsValidSqlDateTime() ? due - DateTime.UtcNow : TimeSpan.Zero;
        RabbitMq.PublishAsync(message, GetMessageQueueExchangeName<T>(), GetMessageQueueName<T>(), "direct", delay,
            GetMessageQueueName<T>(scheduled: true)).GetAwaiter().GetResult();
    }
}
