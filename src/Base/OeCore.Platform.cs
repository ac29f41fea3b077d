using Nest;

namespace TorroZo;

/// <summary>The settings and clients of the Redis cache, the search index and the HTTP logger.</summary>
public partial class OeCore
{
    private Rest _dataCacheRedis;
    private IElasticClient _elastic;

    public bool DataCacheRedisEnabled { get; set; }
    /// <summary>StackExchange.Redis connection string, e.g. "127.0.0.1:6379".</summary>
    public string DataCacheRedisConnectionString { get; set; }
    public Rest DataCacheRedis
    {
        get => _dataCacheRedis ??= new Rest(DataCacheRedisConnectionString, new RestConfig { OperationMode = RestMode.Redis });
        set => _dataCacheRedis = value;
    }

    public bool ElasticSearchEnabled { get; set; }
    public string ElasticSearchUri { get; set; }
    /// <summary>The search client at ElasticSearchUri; null when no URI is set.</summary>
    public IElasticClient Elastic
    {
        get => _elastic ??= ElasticSearchUri.IsNullOrEmpty() ? null : new ElasticClient(new Uri(ElasticSearchUri));
        set => _elastic = value;
    }

    public string HttpLoggerEndpoint { get; set; }
    public string HttpLoggerBearerToken { get; set; }
    public int DefaultCancellationTokenTimeoutMilliseconds { get; set; } = 30000;
}
