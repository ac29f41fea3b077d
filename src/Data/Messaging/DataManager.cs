namespace TorroZo.Data.Messaging;

/// <summary>Reads a stored entity of any kind by its id.</summary>
public static class DataManager
{
    public static Task<T> FindById<T>(long id) where T : BaseEntity => EntityStore.GetAsync<T>(id);
}
