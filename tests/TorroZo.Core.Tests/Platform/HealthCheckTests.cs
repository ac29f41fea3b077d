using Microsoft.Extensions.Diagnostics.HealthChecks;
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
        OeCore.Instance.DatabasesCoreDbConnectionString = null;
        try
        {
            Assert.Equal(HealthStatus.Unhealthy, (await check.CheckHealthAsync(null)).Status);
        }
        finally
        {
            OeCore.Instance.DatabasesCoreDbConnectionString = connectionString;
        }
    }
}
