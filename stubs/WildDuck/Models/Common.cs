// Replacement of the maker's TorroZo.Restme.WildDuck client: response and shared models.
namespace TorroZo.Restme.WildDuck.Models;

public class WdResult
{
    public bool Success { get; set; }
    public string Error { get; set; }
}

public class WdBaseEntityCollectionResponse<T> : WdResult
{
    public int Total { get; set; }
    public int Page { get; set; }
    public List<T> Results { get; set; } = new();
}
