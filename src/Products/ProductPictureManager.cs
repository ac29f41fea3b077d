/*
 * Checks product picture requests and forwards them to the data command; one method also uploads
 * files. Uploading stores each file as a public file item, links it to the product as a picture
 * and collects the links, then may re-read the product and queues a search-data job. Most other
 * methods return a completed task holding null, false or an empty collection when a required id is
 * not positive.
 */
using TorroZo.Common.Products;
using TorroZo.Common.Storage;
using TorroZo.Common.Workflows;
using TorroZo.Core.Storage;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products;

public class ProductPictureManager
{
    public static async Task<ProductPictureCollection> CreateProductPicturesAsync(long accountId, long productId,
        List<FileData> files, long productVariantId = 0)
    {
        // The parallel file tasks below all add to this collection. It is returned even when the
        // checks fail or an error is caught, so it can be empty or partial.
        var pictureCollection = new ProductPictureCollection(); 
        try
        {
            if (productId > 0)
            {
                if (files?.Count > 0 && accountId > 0)
                {
                    // Read once before any upload. Zero means the product or variant has no
                    // default picture yet, and that decides both the default flag below and the
                    // product lookup after the uploads.
                    var defaultPictureFileItemId = await ProductPictureCommand.GetDefaultPictureFileItemIdAsync(
                        productId, productVariantId);
                    // Each file gets its own thread-pool task, and WaitAll blocks until all of
                    // them finish. Pictures therefore arrive in completion order, not input order.
                    Task.WaitAll(files.Select(file => Task.Run(async () =>
                    {
                        var fileItem = new FileItem
                        {
                            AccountId = accountId,
                            FileExtensionName = FileUtils.GetFileExtensionName(file.FileName),
                            Name = file.FileName,
                            IsPublic = true,
                            Status = EntityStatus.Published,
                            FileType = FileType.GenericFile,
                            FileSize = file.Length,
                            StorageType = StorageType.Product,
                            DirectAccessPath = OeStoragePaths.Products.ProductPicture(accountId, productId,file.FileName),
                            DirectAccessDomain = OeCore.InstanceDefault.ProductImagesStorageEndpoint,
                        };
                        // A file whose storage record comes back null or without an id, or whose
                        // storage throws, is skipped and never linked to the product.
                        try
                        {
                            fileItem = await FileItemManager.CreateFileItemAsync(fileItem, file.Data, true);
                        }
                        catch (Exception ex)
                        {
                            OeCore.LogError(ex.Message, ex.StackTrace);
                            fileItem = null;
                        }
                        if (fileItem != null && fileItem.Id > 0)
                        {
                            try
                            {
                                // Only the file at index 0 of the input list is marked default,
                                // and only when no default existed. For example, three files
                                // uploaded to a product that already has a default all get false.
                                var newItem = await ProductPictureCommand.CreateProductPictureAsync(productId,
                                    fileItem.Id,
                                    productVariantId: productVariantId,
                                    true,
                                    isDefaultPicture: defaultPictureFileItemId == 0 && files.IndexOf(file) == 0);
                                if (newItem != null)
                                {
                                    // Several tasks add at the same time, so each add is
                                    // serialized on the collection.
                                    lock (pictureCollection)
                                    {
                                        pictureCollection.Add(newItem);
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                // A failed link is logged, and the file item already stored is
                                // left without a picture record.
                                OeCore.LogError(ex.Message, ex.StackTrace);
                            }
                        }
                    })).ToArray());
                    // Runs only when there was no default before the upload; the result is
                    // discarded.
                    if (defaultPictureFileItemId == 0)
                    {
                        await ProductCommand.GetProductAsync(
                            productId: productId,
                            attemptDifferentVariant: true);
                    }
                    // The job is queued even when no file succeeded. An exception escaping WaitAll
                    // skips both this and the lookup above, and the catch below logs it.
                    OeCore.Instance.QueueJob<Product>(JobQueueType.UpdateProductSearchData,
                        productId);
                }
            }
        }
        catch (Exception ex)
        {
            OeCore.LogError(ex.Message, ex.StackTrace);
        }

        return pictureCollection;
    }

    public static Task<ProductPictureCollection> GetProductPicturesAsync(ProductPictureSearchQuery filters)
    {
        // Either a product id or a linked file item id is enough. A null filter, or neither id,
        // gives an empty collection rather than null.
        if (!(filters?.ProductId > 0) && !(filters?.AssociatedFileItemId > 0))
            return Task.FromResult(new ProductPictureCollection());
        return ProductPictureCommand.GetProductPicturesAsync(filters);
    }

    public static Task<ProductPicture> GetProductPreviewPictureAsync(long productId, long productVariantId = 0,
        long excludePictureFileItemId = 0, bool attemptDifferentVariant = false)
    {
        if (productId > 0)
            return ProductPictureCommand.GetProductPreviewPictureAsync(productId, productVariantId,
                excludePictureFileItemId, attemptDifferentVariant);

        return Task.FromResult(default(ProductPicture));
    }

    public static Task<ProductPicture> UpdateProductPictureAsync(ProductPicture picture)
    {
        // Both a file item id and a product id are required; a null picture fails the first
        // comparison and short-circuits.
        if (picture?.FileItemId > 0 && picture.ProductId > 0)
        {
            return ProductPictureCommand.UpdateProductPictureAsync(picture);
        }

        return Task.FromResult(default(ProductPicture));
    }

    public static Task<ProductPictureCollection> UpdateProductPicturesAsync(ProductPicture[] pictures)
    {
        // All-or-nothing: every picture needs positive product, account and file item ids. For
        // example, three pictures with one AccountId of 0 give a count of 2, not 3, so none are
        // sent and null comes back.
        if ((pictures?.Length ?? 0) > 0 && pictures?.Length == pictures.Count(item =>
                item.ProductId > 0 && item.AccountId > 0 && item.FileItemId > 0))
        {
            return ProductPictureCommand.UpdateProductPicturesAsync(pictures);
        }

        return Task.FromResult(default(ProductPictureCollection));
    }

    public static Task<ProductPicture> AssociateProductPictureAsync(long fileItemId, long productId, long variantId,
        int sortOrder, bool isDefaultPicture = false)
    {
        // The variant id is not checked and passes through as given, including 0.
        if (productId <= 0 || fileItemId <= 0) return Task.FromResult(default(ProductPicture));
        return ProductPictureCommand.AssociateProductVariantPicture(fileItemId, productId, variantId, sortOrder,
            isDefaultPicture);
    }

    public static Task<bool> DissociateProductPictureAsync(long fileItemId, long productId, long variantId)
    {
        // Like the set-default and delete methods below, invalid ids yield false rather than null.
        if (productId > 0 && fileItemId > 0)
        {
            return ProductPictureCommand.DissociateProductPictureAsync(fileItemId, productId, variantId);
        }

        return Task.FromResult(default(bool));
    }

    public static Task<bool> SetDefaultPictureAsync(long productId, long fileItemId, long productVariantId = 0)
    {
        if (productId > 0 && fileItemId > 0)
            return ProductPictureCommand.SetDefaultPictureAsync(productId, fileItemId, productVariantId);

        return Task.FromResult(false);
    }

    public static Task<bool> DeleteProductPictureAsync(long productId, long fileItemId)
    {
        if (productId > 0 && fileItemId > 0)
            return ProductPictureCommand.DeleteProductPictureAsync(productId, fileItemId);

        return Task.FromResult(false);
    }
}
