// Replacement of the maker's Restme RabbitMq client (not served by any registry), over the real
// RabbitMQ.Client: the connection, publishing (to an exchange, or delayed to a queue) and the consumer side (Dome).
using System.Text;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace TorroZo.Restme;

public partial class RabbitMq
{
    private readonly ConnectionFactory _factory;
    private IConnection _connection;

    public RabbitMq(string hostName, int port, string userName, string password, string virtualHost = "/") =>
        _factory = new ConnectionFactory { HostName = hostName, Port = port, UserName = userName, Password = password, VirtualHost = virtualHost ?? "/" };

    /// <summary>True when the server answers: the connection is open or could be opened now.</summary>
    public bool Initialized
    {
        get
        {
            try { return ConnectionAsync().GetAwaiter().GetResult().IsOpen; }
            catch (Exception) { return false; }
        }
    }

    protected async Task<IConnection> ConnectionAsync()
    {
        if (_connection is { IsOpen: true }) return _connection;
        return _connection = await _factory.CreateConnectionAsync();
    }

    /// <summary>Publishes the message as JSON on the durable exchange under the routing key, to the durable queue of that name.</summary>
    public async Task PublishAsync(object message, string exchangeName, string routingKey)
    {
        await using var channel = await (await ConnectionAsync()).CreateChannelAsync();
        await channel.ExchangeDeclareAsync(exchangeName, ExchangeType.Direct, true, false);
        await channel.QueueDeclareAsync(routingKey, true, false, false);
        await channel.QueueBindAsync(routingKey, exchangeName, routingKey);
        await channel.BasicPublishAsync(exchangeName, routingKey, false, new BasicProperties { Persistent = true, ContentType = "application/json" },
            Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
    }

    /// <summary>
    /// Publishes the text as a persistent message to the durable queue of the name; with a delay it
    /// first waits that long in the queue "queueName_Delayed" (queues are declared when missing).
    /// </summary>
    public async Task PublishAsync(string queueName, string message, TimeSpan delay)
    {
        await using var channel = await (await ConnectionAsync()).CreateChannelAsync();
        await channel.QueueDeclareAsync(queueName, true, false, false);
        var properties = new BasicProperties { Persistent = true, ContentType = "application/json" };
        if (delay > TimeSpan.Zero)
        {
            await channel.QueueDeclareAsync(queueName + "_Delayed", true, false, false,
                new Dictionary<string, object> { ["x-dead-letter-exchange"] = "", ["x-dead-letter-routing-key"] = queueName });
            properties.Expiration = ((long)delay.TotalMilliseconds).ToString();
        }

        await channel.BasicPublishAsync("", delay > TimeSpan.Zero ? queueName + "_Delayed" : queueName, false, properties,
            Encoding.UTF8.GetBytes(message));
    }

    /// <summary>
    /// Consumes the queue (also bound to the exchange under the routing key, or its own name) until
    /// stop answers true: each message is read as T and handed to onMessage; true acks it, false or
    /// an unreadable body nacks it (requeued once, then dropped).
    /// </summary>
    public void Dome<T>(Func<T, Task<bool>> onMessage, Func<Task<bool>> stop, string exchangeName, string queueName,
        string routingKey, ushort prefetchCount, bool durable, bool exclusive, bool autoDelete, string exchangeType) =>
        DomeAsync(onMessage, stop, exchangeName, queueName, routingKey, prefetchCount, durable, exclusive, autoDelete, exchangeType)
            .GetAwaiter().GetResult();

    private async Task DomeAsync<T>(Func<T, Task<bool>> onMessage, Func<Task<bool>> stop, string exchangeName, string queueName,
        string routingKey, ushort prefetchCount, bool durable, bool exclusive, bool autoDelete, string exchangeType)
    {
        await using var channel = await (await ConnectionAsync()).CreateChannelAsync();
        await channel.ExchangeDeclareAsync(exchangeName, exchangeType, durable, false);
        await channel.QueueDeclareAsync(queueName, durable, exclusive, autoDelete);
        await channel.QueueBindAsync(queueName, exchangeName, routingKey ?? queueName);
        await channel.BasicQosAsync(0, prefetchCount, false);
        var consumer = new AsyncEventingBasicConsumer(channel);
        consumer.ReceivedAsync += async (_, delivery) =>
        {
            bool done;
            try
            {
                done = await onMessage(JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(delivery.Body.Span)));
            }
            catch (Exception)
            {
                done = false;
            }

            if (done) await channel.BasicAckAsync(delivery.DeliveryTag, false);
            else await channel.BasicNackAsync(delivery.DeliveryTag, false, !delivery.Redelivered);
        };
        await channel.BasicConsumeAsync(queueName, false, consumer);
        while (!await stop() && channel.IsOpen) await Task.Delay(500);
    }
}
