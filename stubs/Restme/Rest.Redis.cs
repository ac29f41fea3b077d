// Replacement of the Restme Rest client's Redis mode (RestMode.Redis): the endpoint is the Redis
// connection string; Post and Get keep each value as JSON under its key through StackExchange.Redis.
using Newtonsoft.Json;
using StackExchange.Redis;

namespace TorroZo.Restme;

public partial class Rest
{
    private ConnectionMultiplexer _redis;

    private IDatabase Redis => (_redis ??= ConnectionMultiplexer.Connect(Endpoint)).GetDatabase();

    /// <summary>Stores the payload under the key; returns it as stored, or default when the write fails.</summary>
    public T Post<T>(string key, object payload)
    {
        try
        {
            var json = JsonConvert.SerializeObject(payload);
            return Redis.StringSet(key, json) ? JsonConvert.DeserializeObject<T>(json) : default;
        }
        catch (Exception e) when (e is RedisException or TimeoutException)
        {
            return default;
        }
    }

    /// <summary>The value stored under the key, or default when there is none or the read fails.</summary>
    public T Get<T>(string key)
    {
        try
        {
            var value = Redis.StringGet(key);
            return value.IsNull ? default : JsonConvert.DeserializeObject<T>(value.ToString());
        }
        catch (Exception e) when (e is RedisException or TimeoutException)
        {
            return default;
        }
    }
}
