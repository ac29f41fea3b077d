// Replacement of the maker's Restme RabbitMq client (not served by any registry), publish side:
// real AMQP through RabbitMQ.Client. Each message goes to a durable queue of its own name through
// the default exchange.
using System.Text;
using RabbitMQ.Client;

namespace TorroZo.Restme;

public partial class RabbitMq : IDisposable
{
    private readonly ConnectionFactory _factory;
    private readonly SemaphoreSlim _lock = new(1, 1);
    private IConnection _connection;
    private IChannel _channel;

    public RabbitMq(string hostName, int port, string userName, string password, string virtualHost = "/")
    {
        _factory = new ConnectionFactory
        {
            HostName = hostName, Port = port, UserName = userName, Password = password, VirtualHost = virtualHost ?? "/"
        };
    }

    /// <summary>True when the server answers: the connection is open or could be opened now.</summary>
    public bool Initialized
    {
        get
        {
            try
            {
                return ConnectionAsync().GetAwaiter().GetResult().IsOpen;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    protected async Task<IConnection> ConnectionAsync()
    {
        if (_connection is { IsOpen: true }) return _connection;
        return _connection = await _factory.CreateConnectionAsync();
    }

    /// <summary>Publishes the text as a persistent message to the durable queue of the name, declaring it when missing.</summary>
    public async Task PublishAsync(string queueName, string message)
    {
        await _lock.WaitAsync();
        try
        {
            if (_channel is not { IsOpen: true }) _channel = await (await ConnectionAsync()).CreateChannelAsync();
            await _channel.QueueDeclareAsync(queueName, durable: true, exclusive: false, autoDelete: false);
            await _channel.BasicPublishAsync("", queueName, false,
                new BasicProperties { Persistent = true, ContentType = "application/json" }, Encoding.UTF8.GetBytes(message));
        }
        finally
        {
            _lock.Release();
        }
    }

    public void Dispose()
    {
        _channel?.Dispose();
        _connection?.Dispose();
    }
}
