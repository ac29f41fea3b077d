/*
 * Deletes EntityField rows by id through EntityStore, returning whether a row was removed.
 */
using TorroZo.Common.Entities;

namespace TorroZo.Data.Entities;

public static class EntityFieldCommand
{
    public static Task<bool> DeleteFieldAsync(long id) => EntityStore.DeleteAsync<EntityField>(id);
}
