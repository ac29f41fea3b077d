/*
 * Builds relative storage paths rooted at an account or site id, and supplies helpers for random
 * file names and whole-stream reads.
 */
using TorroZo.Common.Storage;

namespace TorroZo;

/// <summary>Where stored files go inside their container.</summary>
public static class OeStoragePaths
{
    public static class Websites
    {
        /// <summary>
        /// A null file leaves the trailing slash ("sites/7/"); a leading slash on the file is
        /// stripped, so "/a.css" gives "sites/7/a.css".
        /// </summary>
        public static string SiteStorageFile(long siteId, string file = null) => $"sites/{siteId}/{file?.TrimStart('/')}";
    }

    public static class FileItems
    {
        /// <summary>
        /// Slashes around the sub-folder are trimmed, and with no sub-folder the final TrimEnd
        /// drops the trailing slash.
        /// </summary>
        public static string GenericFilePath(long accountId, StorageType storageType, string extensionName = null, string subFolderPath = null) =>
            $"accounts/{accountId}/{storageType.ToString().ToLowerInvariant()}/{subFolderPath?.Trim('/')}".TrimEnd('/');
    }

    public static class Products
    {
        public static string ProductPicture(long accountId, long productId, string fileName) => $"accounts/{accountId}/products/{productId}/{fileName}";
    }

    public static class SalesOrders
    {
        public static string SalesDocPdf(long accountId, long orderId, string document) => $"accounts/{accountId}/salesorders/{orderId}/{document}.pdf";
    }
}

/// <summary>
/// A null item gives a bare 32-hex-digit name with no extension.
/// </summary>
public static class FileItemHelper
{
    /// <summary>A new unique name with the item's extension.</summary>
    public static string GenerateRandomFileName(FileItem fileItem) => $"{Guid.NewGuid():N}{fileItem?.FileExtensionName}";
}

public static class FileUtils
{
    /// <summary>The extension with its dot (".css"), or empty.</summary>
    public static string GetFileExtensionName(string fileName) => Path.GetExtension(fileName ?? "");

    /// <summary>The stream's bytes from its start.</summary>
    public static byte[] ReadStreamToEnd(Stream stream)
    {
        // Rewinds first, so the stream must be seekable, and all content is returned even if it
        // was already read.
        stream.Position = 0;
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }
}
