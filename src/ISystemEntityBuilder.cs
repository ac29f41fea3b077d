/*
 * Contract for creating, updating and deleting system entities from untyped data.
 */
namespace TorroZo.Core;

public interface ISystemEntityBuilder
{
    Task<BaseEntity> CreateSystemEntityAsync(object data);
    Task<bool> DeleteSystemEntityAsync(long entityId);
    Task<BaseEntity> UpdateSystemEntityAsync(object data);
}
