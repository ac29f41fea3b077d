using Microsoft.Extensions.Logging;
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


    // Messaging: the SMTP relay, SendGrid and Twilio (sent only in production), and the addresses
    // that get the messages outside production.
    public string PlatformTransactionalEmailSmtpHost { get; set; }
    public int PlatformTransactionalEmailSmtpHostPort { get; set; } = 25;
    public string PlatformTransactionalEmailSmtpUser { get; set; }
    public string PlatformTransactionalEmailSmtpPassword { get; set; }
    public string SendGridApiSecret { get; set; }
    /// <summary>SendGrid's API address (null: SendGrid's own).</summary>
    public string SendGridApiHost { get; set; }
    /// <summary>The port of the receiving (MX) hosts that couriers deliver to.</summary>
    public int MxDeliveryPort { get; set; } = 25;
    /// <summary>Sites that answer with the caller's public IP address (null: the public ones the code names).</summary>
    public string[] PublicIpDiscoveryUrls { get; set; }
    public string TwilioAccountSid { get; set; }
    public string TwilioAuthToken { get; set; }
    public string TwilioDefaultSmsNumber { get; set; }
    public string TwilioDefaultCountryCode { get; set; }
    public string EmailBccMonitorAddresses { get; set; }
    public string SmsBccMonitorAddresses { get; set; }

    /// <summary>Put before the names of the event queues (keeps the queues of several hosts on one broker apart).</summary>
    public string MessageQueueNamePrefix { get; set; }

    /// <summary>The queue of an event type: its name, with "_Retry" or "_Scheduled" for those queues.</summary>
    public string GetMessageQueueName<T>(bool retry = false, bool scheduled = false) =>
        MessageQueueNamePrefix + typeof(T).Name + (retry ? "_Retry" : "") + (scheduled ? "_Scheduled" : "");

    public string GetMessageQueueExchangeName<T>() => $"TorroZo.{MessageQueueNamePrefix}{typeof(T).Name}";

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
