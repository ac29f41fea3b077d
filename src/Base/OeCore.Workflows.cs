using TorroZo.Common.Workflows;

namespace TorroZo;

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

    /// <summary>The queue of an event type: its name, with "_Retry" or "_Scheduled" for those queues.</summary>
    public string GetMessageQueueName<T>(bool retry = false, bool scheduled = false) =>
        typeof(T).Name + (retry ? "_Retry" : "") + (scheduled ? "_Scheduled" : "");

    public string GetMessageQueueExchangeName<T>() => $"TorroZo.{typeof(T).Name}";

    /// <summary>Puts the event on its queue; one due later waits until then and arrives on its "_Scheduled" queue.</summary>
    public void QueueJob<T>(T message)
    {
        var due = message switch
        {
            IWorkflowEvent e => e.ScheduledNextRunOnUtc,
            WorkflowJobEvent e => e.ScheduledNextRunOnUtc,
            _ => default
        };
        var delay = due.IsValidSqlDateTime() ? due - DateTime.UtcNow : TimeSpan.Zero;
        RabbitMq.PublishAsync(GetMessageQueueName<T>(scheduled: delay > TimeSpan.Zero), message.JsonSerialize(), delay)
            .GetAwaiter().GetResult();
    }
}
