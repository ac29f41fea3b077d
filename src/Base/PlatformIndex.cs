using Nest;
using TorroZo.Common.Messaging;

namespace TorroZo.Core.Searchers;

/// <summary>The platform's documents in the search index (OeCore.Instance.Elastic), kept under their search index ids.</summary>
public static class PlatformIndex
{
    public static async Task<List<T>> IndexQueryAsync<T>(string indexName, Func<QueryContainerDescriptor<T>, QueryContainer> query)
        where T : class =>
        (await OeCore.Instance.Elastic.SearchAsync<T>(s => s.Index(indexName).Size(1000).Query(query))).Documents.ToList();

    public static async Task<bool> IndexDeleteAsync<T>(T metric, string indexName) where T : class, IPlatformIndexModel =>
        (await OeCore.Instance.Elastic.DeleteAsync<T>(metric.SearchIndexId, d => d.Index(indexName))).IsValid;

    /// <summary>Stores the document as it now is (added when missing), stamped with the update time.</summary>
    public static async Task<bool> IndexUpdateAsync<T>(T modal, string indexName) where T : class, IPlatformIndexModel
    {
        modal.UpdatedDateUtc = DateTime.UtcNow;
        return (await OeCore.Instance.Elastic.IndexAsync(modal, d => d.Index(indexName).Id(modal.SearchIndexId))).IsValid;
    }
}
