/*
 * Probes the Redis data cache by posting a small message to a fixed endpoint and then reading that
 * same endpoint back, timing each step on its own. A step that succeeds but takes 2000 ms or more
 * returns Degraded, and a null or unsuccessful response returns Unhealthy; both cases are also
 * passed to PerformanceUtils.CheckAndAlertPerformance, at Debug and Critical level respectively.
 * With Redis caching disabled the check reports Healthy without contacting Redis.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using TorroZo.Data.Platform;
using TorroZo.Extensions;
using TorroZo.Instance;
using TorroZo.Restme;
using PerformanceUtils = TorroZo.PerformanceUtils;

namespace TorroZo.Core.Platform.HealthChecks;

public class OeAppRedisHealthCheck : IHealthCheck
{
    /// <summary>
    /// Compared with &gt;= against each step separately, so a step taking exactly 2000 ms already
    /// counts as slow.
    /// </summary>
    private const int ExpectedRedisMaxResponseTime = 2000;

    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        if (OeCore.Instance == null)
            return HealthCheckResult.Unhealthy("OE instance unavailable");
        if (OeCore.Instance.DataCacheRedisEnabled)
        {
            var testCacheEndpoint = "health-checks/redis.json";

            var sw = System.Diagnostics.Stopwatch.StartNew();
            // A null response and a false Success both count as a failed write through ?? false,
            // dropping to the Unhealthy return below.
            if (OeCore.Instance.DataCacheRedis.Post<ResponseMessage>(testCacheEndpoint, new ResponseMessage(string.Empty, "redis health check"))?.Success ?? false)
            {
                if (sw.ElapsedMilliseconds >= ExpectedRedisMaxResponseTime)
                {
                    PerformanceUtils.CheckAndAlertPerformance(sw,
                        $"Redis Write Health Check completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedRedisMaxResponseTime}ms",
                        ExpectedRedisMaxResponseTime, LogLevel.Debug);
                    return HealthCheckResult.Degraded(
                        $"Redis Write completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedRedisMaxResponseTime}ms");
                }

                // Resets the timer so the read is judged alone: a 1500 ms write followed by a 900
                // ms read stays Healthy rather than adding up to 2400 ms.
                sw.Restart();
                if (OeCore.Instance.DataCacheRedis.Get<ResponseMessage>(testCacheEndpoint)?.Success ?? false)
                {
                    if (sw.ElapsedMilliseconds >= ExpectedRedisMaxResponseTime)
                    {
                        PerformanceUtils.CheckAndAlertPerformance(sw,
                            $"Redis Get Health Check completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedRedisMaxResponseTime}ms",
                            ExpectedRedisMaxResponseTime, LogLevel.Debug);
                        return HealthCheckResult.Degraded(
                            $"Redis Get completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedRedisMaxResponseTime}ms");
                    }

                    return HealthCheckResult.Healthy();
                }
                else
                {
                    PerformanceUtils.CheckAndAlertPerformance(sw,
                        "Redis Get Health Check failed", ExpectedRedisMaxResponseTime, LogLevel.Critical);
                    return HealthCheckResult.Unhealthy("Redis Get test failed. ");
                }
            }
            // Reached only when the write failed, so sw still holds the write's elapsed time.
            PerformanceUtils.CheckAndAlertPerformance(sw, "Redis Write Health Check failed", ExpectedRedisMaxResponseTime, LogLevel.Critical); 
            return HealthCheckResult.Unhealthy("Redis Write test failed. ");
        }

        return HealthCheckResult.Healthy();
    }
}
