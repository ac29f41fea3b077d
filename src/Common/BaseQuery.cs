namespace TorroZo.Common;

/// <summary>The page of a query: PageIndex is 0-based, and a PageSize of 0 means all rows.</summary>
public class BaseQuery
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
