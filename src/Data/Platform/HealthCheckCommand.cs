namespace TorroZo.Data.Platform;

public static class HealthCheckCommand
{
    /// <summary>One simple select against the core database.</summary>
    public static Task<bool> SelectQueryCheckAsync() => EntityStore.ScalarCheckAsync();
}
