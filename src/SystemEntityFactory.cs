namespace TorroZo.Core;

public class SystemEntityFactory
{
    public static Task<BaseEntity> CreateSystemEntityAsync(Type type, object data)
    {
        var entityBuilder = GetEntityBuilder(type);
        // With no matching builder, the result is null rather than an exception.
        return entityBuilder == null
            ? Task.FromResult<BaseEntity>(null)
            : entityBuilder.CreateSystemEntityAsync(data);
    }

    /// <summary>
    /// The builder is found by naming convention: a type called
    /// "&lt;type.Name&gt;SystemEntityBuilder" in TorroZo.Core.Entities.SystemEntityBuilders within
    /// this assembly.
    /// </summary>
    private static ISystemEntityBuilder GetEntityBuilder(Type type)
    {
        return typeof(SystemEntityFactory).Assembly.GetType(
            $"TorroZo.Core.Entities.SystemEntityBuilders.{type.Name}SystemEntityBuilder") is { } builderType
            ? Activator.CreateInstance(builderType) as ISystemEntityBuilder : null;
    }
}
