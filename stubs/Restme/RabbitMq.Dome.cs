// Replacement of the maker's Restme RabbitMq client (not served by any registry), over the real
// RabbitMQ.Client: the consumer side (Dome), with the connection and a plain publish that it needs.
using System.Text;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace TorroZo.Restme;

public partial class RabbitMq
{
    private readonly IConnection _connection;

    /// <summary>Connects to the broker at the AMQP uri; Initialized tells whether that worked.</summary>
    public RabbitMq(string uri)
    {
        if (string.IsNullOrEmpty(uri)) return;
        try
        {
            _connection = new ConnectionFactory { Uri = new Uri(uri) }.CreateConnectionAsync().GetAwaiter().GetResult();
            Initialized = true;
        }
        catch (Exception)
        {
            Initialized = false;
        }
    }

    public bool Initialized { get; private set; }

    /// <summary>
    /// Publishes the message as JSON on the exchange under the routing key (to the durable queue of that name). With a delay it waits in
    /// the queue "routingKey_Delayed" for that time, then goes to the exchange under delayedRoutingKey.
    /// </summary>
    public async Task PublishAsync(object message, string exchangeName, string routingKey, string exchangeType = "direct",
        TimeSpan delay = default, string delayedRoutingKey = null)
    {
        await using var channel = await _connection.CreateChannelAsync();
        await channel.ExchangeDeclareAsync(exchangeName, exchangeType, true, false);
        // the queue that gets the message is declared here too, so that it waits there for its consumer
        var target = delay > TimeSpan.Zero ? delayedRoutingKey ?? routingKey : routingKey;
        await channel.QueueDeclareAsync(target, true, false, false);
        await channel.QueueBindAsync(target, exchangeName, target);
        var properties = new BasicProperties { Persistent = true, ContentType = "application/json" };
        if (delay > TimeSpan.Zero)
        {
            var holdingQueue = routingKey + "_Delayed";
            await channel.QueueDeclareAsync(holdingQueue, true, false, false, new Dictionary<string, object>
            {
                ["x-dead-letter-exchange"] = exchangeName, ["x-dead-letter-routing-key"] = target
            });
            properties.Expiration = ((long)delay.TotalMilliseconds).ToString();
            exchangeName = "";
            routingKey = holdingQueue;
        }

        await channel.BasicPublishAsync(exchangeName, routingKey, false, properties,
            Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
    }

    /// <summary>
    /// Consumes the queue (bound to the exchange under the routing key, or its own name) until stop
    /// answers true: each message is read as T and handed to onMessage; true acks it, false or an
    /// unreadable body nacks it (requeued once, then dropped).
    /// </summary>
    public void Dome<T>(Func<T, Task<bool>> onMessage, Func<Task<bool>> stop, string exchangeName, string queueName,
        string routingKey, ushort prefetchCount, bool durable, bool exclusive, bool autoDelete, string exchangeType) =>
        DomeAsync(onMessage, stop, exchangeName, queueName, routingKey, prefetchCount, durable, exclusive, autoDelete, exchangeType)
            .GetAwaiter().GetResult();

    private async Task DomeAsync<T>(Func<T, Task<bool>> onMessage, Func<Task<bool>> stop, string exchangeName, string queueName,
        string routingKey, ushort prefetchCount, bool durable, bool exclusive, bool autoDelete, string exchangeType)
    {
        await using var channel = await _connection.CreateChannelAsync();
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
