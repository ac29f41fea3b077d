/*
 * Checks the SQL Server, Redis and Elasticsearch health checks against live services, then breaks
 * each one by changing settings on the shared OeCore.Instance. Each test restores those settings
 * in a finally block, because that instance is shared with the other tests in the run. The Redis
 * and Elastic checks report Healthy when their feature flag is off, even while the client points
 * at an address that cannot be reached.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Nest;
using TorroZo.Restme;
using TorroZo.Core.Platform.HealthChecks;

namespace TorroZo.Core.Tests.Platform;

public class HealthCheckTests
{
    [Fact]
    public async Task SqlCheckIsHealthyAgainstTheDatabaseAndUnhealthyWithoutConnectionString()
    {
        var check = new OeAppSqlServerHealthCheck();
        await check.CheckHealthAsync(null); // the first connection of a run may be slow enough to report Degraded
        Assert.Equal(HealthStatus.Healthy, (await check.CheckHealthAsync(null)).Status);

        var connectionString = OeCore.Instance.DatabasesCoreDbConnectionString;
        // Without a connection string the check reports Unhealthy rather than throwing.
        OeCore.Instance.DatabasesCoreDbConnectionString = null;
        try
        {
            Assert.Equal(HealthStatus.Unhealthy, (await check.CheckHealthAsync(null)).Status);
        }
        finally
        {
            // Restoring the saved string keeps later tests from running against a null connection
            // string.
            OeCore.Instance.DatabasesCoreDbConnectionString = connectionString;
        }
    }

    [Fact]
    public async Task RedisCheckIsHealthyWhenWriteAndReadSucceedOrDisabledAndUnhealthyWhenWriteFails()
    {
        var check = new OeAppRedisHealthCheck();
        Assert.Equal(HealthStatus.Healthy, (await check.CheckHealthAsync(null)).Status);

        // Port 1 on loopback with a 1000 ms connect timeout gives a Redis client whose write fails
        // quickly.
        OeCore.Instance.DataCacheRedis = new Rest("127.0.0.1:1,connectTimeout=1000", new RestConfig { OperationMode = RestMode.Redis });
        try
        {
            Assert.Equal(HealthStatus.Unhealthy, (await check.CheckHealthAsync(null)).Status);
            // Turning the cache off makes the check report Healthy while the broken client is
            // still set.
            OeCore.Instance.DataCacheRedisEnabled = false;
            Assert.Equal(HealthStatus.Healthy, (await check.CheckHealthAsync(null)).Status);
        }
        finally
        {
            OeCore.Instance.DataCacheRedis = null;
            OeCore.Instance.DataCacheRedisEnabled = true;
        }
    }

    [Fact]
    public async Task ElasticCheckIsHealthyWhenIndexAndGetSucceedOrDisabledAndUnhealthyWhenUnreachable()
    {
        var check = new OeAppElassticHealthCheck();
        Assert.Equal(HealthStatus.Healthy, (await check.CheckHealthAsync(null)).Status);

        // Port 1 on loopback cannot be reached, so the index call fails and the check reports
        // Unhealthy.
        OeCore.Instance.Elastic = new ElasticClient(new Uri("http://127.0.0.1:1"));
        try
        {
            Assert.Equal(HealthStatus.Unhealthy, (await check.CheckHealthAsync(null)).Status);
            OeCore.Instance.ElasticSearchEnabled = false;
            Assert.Equal(HealthStatus.Healthy, (await check.CheckHealthAsync(null)).Status);
        }
        finally
        {
            OeCore.Instance.Elastic = null;
            OeCore.Instance.ElasticSearchEnabled = true;
        }
    }
}
