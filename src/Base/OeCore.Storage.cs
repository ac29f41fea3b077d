using TorroZo.Common.Storage;

namespace TorroZo;

/// <summary>The blob storage of stored files: one container URL a kind of file, and their clients.</summary>
public partial class OeCore
{
    private Rest _bizDataAzureStorage, _productImageStorage, _siteDataAzureStorage;

    /// <summary>Connection string of the storage account holding the containers below.</summary>
    public string AzureStorageConnectionString { get; set; }
    public string BizDataStorageEndpoint { get; set; }
    public string ProductImagesStorageEndpoint { get; set; }
    public string SiteDataStorageEndpoint { get; set; }

    public Rest BizDataAzureStorage => _bizDataAzureStorage ??= BlobStorage(BizDataStorageEndpoint);
    public Rest ProductImageStorage => _productImageStorage ??= BlobStorage(ProductImagesStorageEndpoint);
    public Rest SiteDataAzureStorage => _siteDataAzureStorage ??= BlobStorage(SiteDataStorageEndpoint);

    private Rest BlobStorage(string endpoint) => endpoint.IsNullOrEmpty()
        ? null
        : new Rest(endpoint, new RestConfig { AzureStorageConnectionString = AzureStorageConnectionString });

    /// <summary>The storage client that files of the type are kept in; null for none.</summary>
    public static Rest GetStorage(StorageType storageType) => storageType switch
    {
        StorageType.Purchase or StorageType.BizGeneric or StorageType.BizDiagram or StorageType.BizReport or StorageType.Temp
            or StorageType.ExportImportFileStore or StorageType.Test => InstanceDefault.BizDataAzureStorage,
        StorageType.Product => InstanceDefault.ProductImageStorage,
        StorageType.SiteCss or StorageType.SiteThemes or StorageType.WebsiteMediaBank => InstanceDefault.SiteDataAzureStorage,
        _ => null
    };
}
