using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using Nest;
using TorroZo.Common.Updates;

namespace TorroZo.Core.Platform.HealthChecks;

/// <summary>
/// Probes the search index by writing and reading back one fixed document, reporting slow steps as
/// degraded and failed steps as unhealthy.
/// </summary>
public class OeAppElassticHealthCheck : IHealthCheck
{
    private const string ElasticHealthCheckIndexName = "oe-elastic-health-check-index";
    /// <summary>
    /// Milliseconds; each step is timed separately, so write and read may each take up to just
    /// under 3000 ms and still be healthy.
    /// </summary>
    private const int ExpectedElasticMaxResponseTime = 3000;

    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = new CancellationToken())
    {
        if (OeCore.Instance == null) return HealthCheckResult.Unhealthy("OE instance unavailable");
        // When search is disabled or has no URI the check reports healthy, so an unconfigured
        // index never fails the service.
        if (OeCore.Instance.ElasticSearchEnabled
            && OeCore.Instance.ElasticSearchUri.IsNotNullOrEmpty())
        {
            var sw = Stopwatch.StartNew();
            var response = await OeCore.Instance.Elastic.IndexAsync(new ResponseMessage(string.Empty, "elastic health check", true, "TotalRecordsCount")
                                                                  , desc => desc.Index(ElasticHealthCheckIndexName).Id(0), cancellationToken);
            if (response?.IsValid ?? false)
            {
                // A slow write returns degraded before the read is attempted.
                if (ExpectedElasticMaxResponseTime <= sw.ElapsedMilliseconds)
                {
                    sw.CheckAndAlertPerformance($"Elastic Write Health Check completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedElasticMaxResponseTime}ms",
                                                ExpectedElasticMaxResponseTime, LogLevel.Debug);
                    return HealthCheckResult.Degraded($"Elastic Write Health Check completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedElasticMaxResponseTime}ms");
                }

                // Restarted so the read is timed on its own, without the write time.
                sw.Restart();
                if ((await OeCore.Instance.Elastic.GetAsync<ResponseMessage>(new GetRequest(ElasticHealthCheckIndexName, 0), cancellationToken))?.IsValid ?? false)
                {
                    if (ExpectedElasticMaxResponseTime <= sw.ElapsedMilliseconds)
                    {
                        sw.CheckAndAlertPerformance($"Elastic Get Health Check completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedElasticMaxResponseTime}ms",
                                                    ExpectedElasticMaxResponseTime, LogLevel.Debug);
                        return HealthCheckResult.Degraded($"Elastic Get Health Check completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedElasticMaxResponseTime}ms");
                    }

                    return HealthCheckResult.Healthy();
                }

                sw.CheckAndAlertPerformance("Elastic Get Health Check failed"
                                          , ExpectedElasticMaxResponseTime, LogLevel.Critical);
                return HealthCheckResult.Unhealthy($"Elastic Get test failed. ");
            }

            sw.CheckAndAlertPerformance("Elastic Write Health Check failed"
                                      , ExpectedElasticMaxResponseTime, LogLevel.Critical);
            return HealthCheckResult.Unhealthy($"Elastic Write Health Check test failed. ");
        }

        // Reached only when search is disabled or unconfigured.
        return HealthCheckResult.Healthy();
    }
}
