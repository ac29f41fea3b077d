/*
 * Runs a basic select against the core database when a core connection string is set, and turns
 * the result and its duration into a health status. A true result under 500 ms is Healthy, one at
 * or above 500 ms is Degraded, and a false result or any thrown exception is Unhealthy; slow runs
 * are reported through PerformanceUtils.CheckAndAlertPerformance at Debug level, failures at
 * Critical level.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using TorroZo.Data.Platform;
using TorroZo.Extensions;
using TorroZo.Instance;

namespace TorroZo.Core.Platform.HealthChecks;

public class OeAppSqlServerHealthCheck : IHealthCheck
{

    /// <summary>
    /// The stopwatch spans the whole awaited SelectQueryCheckAsync call, so this limit covers all
    /// of it.
    /// </summary>
    private const int ExpectedConnectionMaxResponseTime = 500;
    /// <summary>
    /// Used only as the alert threshold on failure paths; it never decides the returned status.
    /// </summary>
    private const int ExpectedMaxExecutionTime = 5000;

    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        if (OeCore.Instance == null)
            return HealthCheckResult.Unhealthy("OE instance unavailable");

        //now perform a simple query to check if the database is healthy

        if (OeCore.Instance.DatabasesCoreDbConnectionString.IsNotNullOrEmpty())
        {
            // Started before the try so the catch block can still report how long the failed
            // attempt ran.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                //lets perform a simple select query to just verify if the database is healthy
                var result = await TorroZo.Data.Platform.HealthCheckCommand.SelectQueryCheckAsync();

                if (result)
                {
                    if (sw.ElapsedMilliseconds >= ExpectedConnectionMaxResponseTime)
                    {
                        PerformanceUtils.CheckAndAlertPerformance(sw,
                            $"SQL Server query completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedConnectionMaxResponseTime}ms",
                            ExpectedConnectionMaxResponseTime, LogLevel.Debug);
                        return HealthCheckResult.Degraded(
                            $"SQL Server query completed in {sw.ElapsedMilliseconds}ms, slower than expected {ExpectedConnectionMaxResponseTime}ms");
                    }

                    sw.Restart();
                    return HealthCheckResult.Healthy();
                }

                // A false result is treated as a failure even though nothing threw.
                PerformanceUtils.CheckAndAlertPerformance(sw, "SQL Server basic query Health Check returned no result.",
                    ExpectedMaxExecutionTime, LogLevel.Critical);
                return HealthCheckResult.Unhealthy("SQL Server query health check returned no result.");
            }
            catch (Exception e)
            {
                PerformanceUtils.CheckAndAlertPerformance(sw,
                    $"SQL Server connection issue - basic query Health Check execution failed.",
                    ExpectedMaxExecutionTime, LogLevel.Critical);
                return HealthCheckResult.Unhealthy($"SQL Server query health check failed. {e.Message}");
            }
        }

        // A missing or empty connection string is reported as a failure here, not as a skipped
        // check.
        return HealthCheckResult.Unhealthy("Db connection string not identified.");
    }

}
