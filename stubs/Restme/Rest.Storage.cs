// Replacement of the maker's TorroZo.Restme client (part): a Rest whose endpoint is an Azure blob
// container URL uploads with Azure.Storage.Blobs; the container is made public, so a GET of the
// endpoint joined with a path reads a blob back.
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace TorroZo.Restme;

public partial class RestConfig
{
    /// <summary>The storage account's connection string; set for blob storage clients.</summary>
    public string AzureStorageConnectionString { get; set; }
}

public partial class Rest
{
    private BlobContainerClient _container;

    private async Task<BlobContainerClient> ContainerAsync()
    {
        if (_container != null) return _container;
        var container = new BlobContainerClient(Config.AzureStorageConnectionString, new Uri(Endpoint).Segments.Last().Trim('/'));
        await container.CreateIfNotExistsAsync(PublicAccessType.Blob);
        return _container = container;
    }

    /// <summary>Uploads the stream from its start as the blob at the path, replacing one there; returns default.</summary>
    public async Task<T> PostAsync<T>(string path, Stream data)
    {
        if (data.CanSeek) data.Position = 0;
        await (await ContainerAsync()).GetBlobClient(path.TrimStart('/')).UploadAsync(data, overwrite: true);
        return default;
    }
}
