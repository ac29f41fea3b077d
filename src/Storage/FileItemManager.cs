/*
 * Validates file-item metadata, records it through FileItemCommand, and then uploads the content
 * to the storage backend that matches the item's StorageType. Create and update check the item
 * first: it needs a name, a positive size and the generic file type. They then reject any path
 * with a ".." segment and normalise the status. Only after the metadata save returns a positive Id
 * do they post the stream. Bulk creation walks a tree of FileData, saves each node and recurses
 * into folder children with a copied association that points at the new folder. The class also
 * reads stored text back, resolves ancestor chains, seeds default site files when a root SiteCss
 * listing is empty, and samples a CSV header and its first rows.
 */
using System.Globalization;
using System.IO.Compression;
using CsvHelper;
using TorroZo.Common.Storage;
using TorroZo.Data.Storage;

namespace TorroZo.Core.Storage
{
    public static class FileItemManager
    {
        /// <summary>
        /// Returns null with no side effects unless the stream has bytes, the item has a name,
        /// FileSize is above zero and FileType is GenericFile. The first switch fixes
        /// DirectAccessDomain and, for some types, DirectAccessPath before the metadata is saved,
        /// so the stored record already carries them. An unsupported storage type throws at that
        /// point, before anything is written. The stream goes out only after FileItemCommand
        /// returns an item with a positive Id.
        /// </summary>
        public static async Task<FileItem> CreateFileItemAsync(FileItem newFileItem,
            System.IO.Stream data,
            bool regenerateCache = true)
        {
            if (data is {Length: > 0} && newFileItem?.Name.IsNotNullOrEmpty() == true && newFileItem?.FileSize > 0 && newFileItem?.FileType == FileType.GenericFile)
            {
                // The same stream is posted later, so it is rewound here; otherwise the upload
                // would start from wherever the caller left the position, possibly at the end.
                data.Position = 0;
                // Items awaiting approval keep that status; any other status, including an
                // inactive one, becomes Active.
                if (newFileItem.Status != EntityStatus.AwaitApproval)
                {
                    newFileItem.Status = EntityStatus.Active;
                }
                // This switch only prepares the endpoint and path; the matching upload backend is
                // chosen again in the second switch after saving.
                switch (newFileItem.StorageType)
                {
                    case StorageType.Purchase:
                    case StorageType.BizGeneric:
                    case StorageType.BizDiagram:
                    case StorageType.BizReport:
                        newFileItem.DirectAccessDomain = OeCore.InstanceDefault.BizDataStorageEndpoint;
                        break;
                    case StorageType.Product:
                        //this is a product specific storage. So we need to update product specific storage direct access domain
                        newFileItem.DirectAccessDomain = OeCore.InstanceDefault.ProductImagesStorageEndpoint;
                        break;
                    case StorageType.SiteCss:
                    case StorageType.SiteThemes:
                    case StorageType.WebsiteMediaBank:
                        newFileItem.DirectAccessDomain = OeCore.InstanceDefault.SiteDataStorageEndpoint;
                        // A path is generated only when none was supplied, so callers such as
                        // CreateDefaultSiteFilesAsync keep their fixed names; with SiteId 0 and no
                        // path, the path stays empty.
                        if (newFileItem.DirectAccessPath.IsNullOrEmpty() && newFileItem.SiteId > 0)
                        {
                            //this is a site specific file storage. So we need to update Site-Uri and direct storage path
                            newFileItem.DirectAccessPath = OeStoragePaths.Websites
                                .SiteStorageFile(newFileItem.SiteId,
                                    FileItemHelper.GenerateRandomFileName(newFileItem));
                        }

                        break;
                    // NotDefined, Reserved and any unlisted value all land here and throw before
                    // any metadata is saved.
                    case StorageType.NotDefined:
                    default:
                        throw new TorroZoSecurityException("cannot save a file item with unspecified storage type");
                    case StorageType.Temp:
                    case StorageType.ExportImportFileStore:
                    case StorageType.Test:
                        // These types fall back to the item name as the path, for example Name
                        // "report.csv" gives DirectAccessPath "report.csv".
                        if (newFileItem.DirectAccessPath.IsNullOrEmpty())
                        {
                            newFileItem.DirectAccessPath = newFileItem.Name;
                        }

                        break;
                }

                // Runs after the switch so that paths taken from the name or generated above are
                // checked too; "a/../b" splits into "a", "..", "b" and is rejected.
                if (HasParentSegment(newFileItem.DirectAccessPath))
                {
                    throw new TorroZoSecurityException("cannot save a file item outside of its storage path");
                }

                // Mirrors the item's owner, creator, site, storage type and parent so the store
                // can link the new record.
                var fileItemAssociationData = new FileItemAssociationData()
                {
                    OwnerAccountId = newFileItem.AccountId,
                    CreatedByUserId = newFileItem.CreatedByUserId,
                    SiteId = newFileItem.SiteId,
                    StorageType = newFileItem.StorageType,
                    ParentFileItemId = newFileItem.ParentFileId
                };
                var result = await FileItemCommand.CreateFileItemAsync(newFileItem, fileItemAssociationData,
                    regenerateCache);
                // A null result or one without a positive Id is returned as is and nothing is
                // uploaded.
                if (result?.Id > 0)
                {
                    // Each backend here matches the endpoint assigned in the first switch, so the
                    // stored domain and the upload target agree.
                    switch (newFileItem.StorageType)
                    {
                        case StorageType.BizGeneric:
                        case StorageType.BizDiagram:
                        case StorageType.BizReport:
                        case StorageType.Purchase:
                            await OeCore.InstanceDefault.BizDataAzureStorage
                                ?.PostAsync<System.IO.Stream>(newFileItem.DirectAccessPath, data);
                            break;
                        case StorageType.Product:
                            await OeCore.InstanceDefault.ProductImageStorage
                                ?.PostAsync<System.IO.Stream>(newFileItem.DirectAccessPath, data);
                            break;
                        case StorageType.SiteCss:
                        case StorageType.SiteThemes:
                        case StorageType.WebsiteMediaBank:
                            await OeCore.InstanceDefault.SiteDataAzureStorage
                                ?.PostAsync<System.IO.Stream>(newFileItem.DirectAccessPath, data);
                            break;
                        case StorageType.Temp:
                        case StorageType.ExportImportFileStore:
                        case StorageType.Test:
                            //these storage types are not stored in azure storage, so no need to upload it again.
                            break;
                        case StorageType.NotDefined:
                        case StorageType.Reserved:
                        default:
                            throw new TorroZoSecurityException("cannot save a file item with unspecified storage type");
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Applies the same name, size and type checks as creation but does not require a stream,
        /// so metadata can be changed without new content. The existing DirectAccessPath is used as
        /// is: it is never generated here and serves as the upload target.
        /// </summary>
        public static async Task<FileItem> UpdateFileItemAsync(FileItem newFileItem,
            System.IO.Stream data,
            bool regenerateCache = true)
        {
            if (newFileItem?.Name.IsNotNullOrEmpty() == true && newFileItem?.FileSize > 0 && newFileItem?.FileType == FileType.GenericFile)
            {
                // Checked before the metadata update so a rejected path leaves the stored record
                // unchanged.
                if (HasParentSegment(newFileItem.DirectAccessPath))
                {
                    throw new TorroZoSecurityException("cannot save a file item outside of its storage path");
                }

                if (newFileItem.Status != EntityStatus.AwaitApproval)
                {
                    newFileItem.Status = EntityStatus.Active;
                }

                var result = await FileItemCommand.UpdateFileItemAsync(newFileItem);
                // With a null or empty stream the method stops after the metadata save, so the
                // storage-type switch, including its throwing branch, only runs when content is
                // supplied.
                if (result?.Id > 0 && data?.Length > 0)
                {
                    // Rewinds the stream so the upload sends it from the first byte.
                    data.Position = 0;
                    switch (newFileItem.StorageType)
                    {
                        case StorageType.Purchase:
                        case StorageType.BizGeneric:
                        case StorageType.BizDiagram:
                        case StorageType.BizReport:
                            newFileItem.DirectAccessDomain = OeCore.InstanceDefault.BizDataStorageEndpoint;
                            await OeCore.InstanceDefault.BizDataAzureStorage
                                ?.PostAsync<System.IO.Stream>(newFileItem.DirectAccessPath, data);
                            break;
                        case StorageType.Product:
                            //this is a product specific storage. So we need to update product specific storage direct access domain
                            newFileItem.DirectAccessDomain = OeCore.InstanceDefault.ProductImagesStorageEndpoint;
                            await OeCore.InstanceDefault.ProductImageStorage
                                ?.PostAsync<System.IO.Stream>(newFileItem.DirectAccessPath, data);
                            break;
                        case StorageType.SiteCss:
                        case StorageType.SiteThemes:
                        case StorageType.WebsiteMediaBank:
                            newFileItem.DirectAccessDomain = OeCore.InstanceDefault.SiteDataStorageEndpoint;
                            await OeCore.InstanceDefault.SiteDataAzureStorage
                                ?.PostAsync<System.IO.Stream>(newFileItem.DirectAccessPath, data);

                            break;
                        case StorageType.NotDefined:
                        default:
                            throw new TorroZoSecurityException("cannot save a file item with unspecified storage type");
                        case StorageType.Temp:
                        case StorageType.ExportImportFileStore:
                        case StorageType.Test:
                            //no need to update azure storage. Already updated in the file
                            break;
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Ids of zero or below get a completed null task without calling the store.
        /// </summary>
        public static Task<FileItem> GetFileItemAsync(long fileItemId)
        {
            if (fileItemId > 0)
            {
                return FileItemCommand.GetFileItemAsync(fileItemId);
            }

            return Task.FromResult<FileItem>(null);
        }

        /// <summary>
        /// Ids of zero or below get a completed null task without calling the store.
        /// </summary>
        public static Task<ImportExportFileItem> GetImportExportFileItemAsync(long fileItemId)
        {
            if (fileItemId <= 0)
            {
                return Task.FromResult<ImportExportFileItem>(null);
            }
            return FileItemCommand.GetImportExportFileItemAsync(fileItemId);
        }
        
        /// <summary>
        /// Requires OwnerAccountId above zero; otherwise it returns an empty collection. A
        /// non-empty page from the store is returned directly. When the page is empty and the
        /// request is for the root of a SiteCss folder with SiteId above zero, the default site
        /// files are created and returned instead. That result is not paged or filtered by the
        /// search keywords.
        /// </summary>
        public static async Task<FileItemCollection> GetFileItemsAsync(
            int pageIndex, int pageSize,
            FileItemAssociationData request,
            string searchNameKeywords = null)
        {
            if (request?.OwnerAccountId > 0)
            {
                var fileItems = await FileItemCommand.GetFileItemsAsync(pageIndex, pageSize, request, searchNameKeywords);
                if (fileItems?.Count > 0)
                    return fileItems;
                // Only root listings are seeded, so an empty subfolder still yields an empty
                // collection.
                if (request.ParentFileItemId == 0)
                {
                    switch (request.StorageType)
                    {
                        //Handle this storages here onError. Need to create the files first
                        case StorageType.SiteCss:
                            if (request.SiteId > 0)
                            {
                                return await CreateDefaultSiteFilesAsync(request.OwnerAccountId, request.SiteId);
                            }

                            break;
                        case StorageType.NotDefined:
                        case StorageType.WebsiteMediaBank:
                        case StorageType.SiteThemes:
                        case StorageType.Purchase:
                        case StorageType.BizGeneric:
                        case StorageType.BizDiagram:
                        case StorageType.BizReport:
                        case StorageType.Reserved:
                        case StorageType.Test:
                        case StorageType.ExportImportFileStore:
                        default:
                            break;
                    }
                }
            }

            return new FileItemCollection();
        }

        /// <summary>
        /// Returns the chain root-first with the given item last. For example, item 30 with parent
        /// 20, whose parent is 10 and has no parent: call(10) gives [10], call(20) gives [20] plus
        /// [10] inserted before it, giving [10,20], and call(30) gives [10,20,30]. A missing item
        /// ends the chain at that point.
        /// </summary>
        public static async Task<FileItemCollection> GetFileItemParents(
            long parentFileItemId)
        {
            if (parentFileItemId > 0)
            {
                var parents = new FileItemCollection();
                var parentFileItem = await FileItemCommand.GetFileItemAsync(parentFileItemId);
                if (parentFileItem?.Id > 0)
                {
                    parents.Add(parentFileItem);
                    if (parentFileItem.ParentFileId > 0)
                    {
                        var parentsBaseParents = await GetFileItemParents(parentFileItem.ParentFileId);
                        if (parentsBaseParents?.Count > 0)
                        {
                            parents.InsertRange(0, parentsBaseParents);
                        }
                    }
                }

                return parents;
            }

            return new FileItemCollection();
        }

        /// <summary>
        /// Builds four SiteCss items with fixed names, two .css and two .js, each holding a short
        /// placeholder text. Each DirectAccessPath is set to SiteStorageFile(siteId, name), so
        /// CreateFileItemAsync keeps those names. The items are created one after another, each
        /// saving metadata and uploading its stream.
        /// </summary>
        private static async Task<FileItemCollection> CreateDefaultSiteFilesAsync(long accountId, long siteId)
        {
            var defaultMasterCssFileItem = new FileItem()
            {
                FileSize = 0,
                FileType = FileType.GenericFile,
                Name = "oe-master.css",
                AccountId = accountId,
                SiteId = siteId,
                Status = EntityStatus.Active,
                IsPublic = true,
                StorageType = StorageType.SiteCss,
                CreatedOnUtc = DateTime.UtcNow,
                FileExtensionName = ".css"
            };
            var defaultMasterCssFileData = StringUtils.GenerateStreamFromString(
                "//default master css file");
            // The size is taken from the placeholder stream, because the initial 0 would make
            // CreateFileItemAsync return null.
            defaultMasterCssFileItem.FileSize =
                defaultMasterCssFileData?.Length.GetLongIntegerValueFromObject() ?? 0;
            // A preset path stops CreateFileItemAsync from substituting a random file name for
            // this site file.
            defaultMasterCssFileItem.DirectAccessPath = OeStoragePaths.Websites
                .SiteStorageFile(siteId, defaultMasterCssFileItem.Name);

            var masterCssCustomFile = new FileItem()
            {
                FileSize = 0,
                FileType = FileType.GenericFile,
                Name = "oe-custom.css",
                AccountId = accountId,
                SiteId = siteId,
                Status = EntityStatus.Active,
                IsPublic = true,
                StorageType = StorageType.SiteCss,
                CreatedOnUtc = DateTime.UtcNow,
                FileExtensionName = ".css"
            };
            var masterCssCustomFileData = StringUtils.GenerateStreamFromString(
                "//default custom css file");
            masterCssCustomFile.FileSize = masterCssCustomFileData?.Length.GetLongIntegerValueFromObject() ?? 0;
            masterCssCustomFile.DirectAccessPath = OeStoragePaths.Websites
                .SiteStorageFile(siteId, masterCssCustomFile.Name);

            var masterJsFile = new FileItem()
            {
                FileSize = 0,
                FileType = FileType.GenericFile,
                Name = "oe-master.js",
                AccountId = accountId,
                SiteId = siteId,
                Status = EntityStatus.Active,
                IsPublic = true,
                StorageType = StorageType.SiteCss,
                CreatedOnUtc = DateTime.UtcNow,
                FileExtensionName = ".js"
            };
            var masterJsFileData = StringUtils.GenerateStreamFromString(
                "//default master js file");
            masterJsFile.FileSize =
                masterJsFileData?.Length.GetLongIntegerValueFromObject() ?? 0;
            masterJsFile.DirectAccessPath = OeStoragePaths.Websites
                .SiteStorageFile(siteId, masterJsFile.Name);


            var masterJsCustomFile = new FileItem()
            {
                FileSize = 0,
                FileType = FileType.GenericFile,
                Name = "oe-custom.js",
                AccountId = accountId,
                SiteId = siteId,
                Status = EntityStatus.Active,
                IsPublic = true,
                StorageType = StorageType.SiteCss,
                CreatedOnUtc = DateTime.UtcNow,
                FileExtensionName = ".js"
            };
            var masterJsCustomFileData = StringUtils.GenerateStreamFromString(
                "//default custom js file");
            masterJsCustomFile.FileSize =
                masterJsCustomFileData?.Length.GetLongIntegerValueFromObject() ?? 0;
            masterJsCustomFile.DirectAccessPath = OeStoragePaths.Websites
                .SiteStorageFile(siteId, masterJsCustomFile.Name);

            // The creates run sequentially; if one throws, the items created before it stay stored
            // and the rest are not attempted.
            var newlyCreatedCssMasterFile = await CreateFileItemAsync(defaultMasterCssFileItem,
                defaultMasterCssFileData, true);
            var newlyCreatedCssMasterCustomFile = await CreateFileItemAsync(masterCssCustomFile,
                masterCssCustomFileData, true);
            var newlyCreatedJsMasterFile = await CreateFileItemAsync(masterJsFile, masterJsFileData, true);
            var newlyCreatedJsMasterCustomFile = await CreateFileItemAsync(masterJsCustomFile,
                masterJsCustomFileData, true);

            // The four results are returned only when the master .css and master .js items both
            // received Ids; otherwise the caller gets an empty collection even though some files
            // may already exist.
            if (newlyCreatedCssMasterFile?.Id > 0 &&
                newlyCreatedJsMasterFile?.Id > 0)
            {
                return new FileItemCollection {newlyCreatedCssMasterFile, newlyCreatedJsMasterFile, newlyCreatedJsMasterCustomFile, newlyCreatedCssMasterCustomFile};
            }

            return new FileItemCollection();
        }

        /// <summary>
        /// A non-positive account or an empty path gives a completed null task without querying the
        /// store.
        /// </summary>
        public static Task<FileItem> GetFileItemByPath(
            long accountId,
            StorageType storageType,
            string directAccessPath)
        {
            if (accountId > 0 &&
                directAccessPath.IsNotNullOrEmpty())
            {
                return FileItemCommand.GetFileItemByPath(accountId, storageType, directAccessPath);
            }

            return Task.FromResult<FileItem>(null);
        }

        /// <summary>
        /// For each FileData entry it builds an item whose path is GenericFilePath for the owner,
        /// type, extension and subfolder, followed by "/" and the file name. The switch then sets
        /// the endpoint, the backend and the public flag, and for site types it rewrites the path
        /// under the site folder. The metadata is saved next; only on a positive Id does the item
        /// join the result and either recurse into its children or upload its data. The returned
        /// collection holds only this level's items, not their descendants.
        /// </summary>
        public static async Task<FileItemCollection> CreateFileItemsAsync(
            List<FileData> fileData,
            FileItemAssociationData fileItemAssociationData)
        {
            FileItemCollection result = new FileItemCollection();
            if (fileData?.Count > 0)
            {
                // A null or empty list, a missing owner or a NotDefined type returns the empty
                // collection without throwing.
                if (fileItemAssociationData?.OwnerAccountId > 0 && fileItemAssociationData.StorageType != StorageType.NotDefined)
                {
                    // Every name at this level and the subfolder are checked before any item is
                    // saved, so one bad name rejects the whole level; children are checked again
                    // when the recursion reaches them.
                    if (HasParentSegment(fileItemAssociationData.SubFolderPath) ||
                        fileData.Any(f => HasParentSegment(f?.FileName)))
                    {
                        throw new TorroZoSecurityException(
                            "cannot save a file item outside of its storage path");
                    }

                    foreach (var file in fileData)
                    {
                        var fileItemExtension = FileUtils.GetFileExtensionName(file.FileName);
                        // The endpoint and the public flag are defaults that the switch below
                        // overrides; the final values are copied onto the item after it.
                        var storageEndpointUri = OeCore.InstanceDefault.BizDataStorageEndpoint;
                        var predefinedStoragePath = OeStoragePaths.FileItems.GenericFilePath(
                            fileItemAssociationData.OwnerAccountId,
                            fileItemAssociationData.StorageType,
                            extensionName: fileItemExtension,
                            subFolderPath: fileItemAssociationData.SubFolderPath);
                        var isPublic = false;
                        var fileItem = new FileItem()
                        {
                            AccountId = fileItemAssociationData.OwnerAccountId,
                            FileExtensionName = fileItemExtension,
                            Name = file.FileName,
                            IsPublic = isPublic,
                            Status = EntityStatus.Active,
                            FileType = file.IsDirectory ? FileType.Folder : FileType.GenericFile,
                            FileSize = file.Length,
                            StorageType = fileItemAssociationData.StorageType,
                            DirectAccessPath = $"{predefinedStoragePath}/{file.FileName}",
                            DirectAccessDomain = storageEndpointUri,
                            SiteId = fileItemAssociationData.SiteId,
                            ParentFileId = fileItemAssociationData.ParentFileItemId,
                            CreatedOnUtc = DateTime.UtcNow,
                            CreatedByUserId = fileItemAssociationData.CreatedByUserId
                        };
                        // Every non-throwing branch assigns storage, which satisfies definite
                        // assignment before the upload.
                        Rest storage;
                        switch (fileItemAssociationData.StorageType)
                        {
                            case StorageType.Temp:
                            case StorageType.BizGeneric:
                            case StorageType.Test:
                            case StorageType.BizDiagram:
                            case StorageType.BizReport:
                            case StorageType.ExportImportFileStore:
                            case StorageType.Purchase:
                                storageEndpointUri = OeCore.InstanceDefault.BizDataStorageEndpoint;
                                storage = OeCore.InstanceDefault.BizDataAzureStorage;
                                break;
                            case StorageType.Product:
                                // Product and site storage types make the item public; all other
                                // types stay private.
                                isPublic = true;
                                storageEndpointUri = OeCore.InstanceDefault.ProductImagesStorageEndpoint;
                                storage = OeCore.InstanceDefault.ProductImageStorage;
                                break;
                            case StorageType.SiteCss:
                            case StorageType.SiteThemes:
                                isPublic = true;
                                storageEndpointUri = OeCore.InstanceDefault.SiteDataStorageEndpoint;
                                storage = OeCore.InstanceDefault.SiteDataAzureStorage;
                                //when this file is stored for a site or customer,
                                //ensure we strip away accountId/sids from the path as this is an associated file.
                                if (fileItemAssociationData.SiteId > 0)
                                {
                                    // The base path becomes the site folder without its slashes,
                                    // so the Replace on folder paths further down strips the site
                                    // prefix and leaves the relative subfolder.
                                    predefinedStoragePath = OeStoragePaths.Websites
                                        .SiteStorageFile(fileItemAssociationData.SiteId)
                                        .Trim('/');
                                    // Site CSS and theme files keep their own name, for example
                                    // SubFolderPath "img" and name "a.png" give
                                    // SiteStorageFile(siteId, "img/a.png"); an empty SubFolderPath
                                    // passes "/a.png".
                                    fileItem.DirectAccessPath = OeStoragePaths.Websites
                                        .SiteStorageFile(fileItemAssociationData.SiteId,
                                            $"{fileItemAssociationData.SubFolderPath}/{fileItem.Name}");
                                }

                                break;
                            case StorageType.WebsiteMediaBank:
                                isPublic = true;
                                storageEndpointUri = OeCore.InstanceDefault.SiteDataStorageEndpoint;
                                storage = OeCore.InstanceDefault.SiteDataAzureStorage;
                                //when this file is stored for a site or customer,
                                //ensure we strip away accountId/sids from the path as this is an associated file.
                                if (fileItemAssociationData.SiteId > 0)
                                {
                                    predefinedStoragePath = OeStoragePaths.Websites
                                       .SiteStorageFile(fileItemAssociationData.SiteId)
                                         .Trim('/');
                                    // Media bank files are stored under a name from
                                    // FileItemHelper.GenerateRandomFileName instead of the
                                    // uploaded name, inside the given subfolder.
                                    fileItem.DirectAccessPath = OeStoragePaths.Websites
                                        .SiteStorageFile(fileItemAssociationData.SiteId,
                                            $"{fileItemAssociationData.SubFolderPath}/{FileItemHelper.GenerateRandomFileName(fileItem)}");
                                }

                                break;
                            case StorageType.NotDefined:
                            default:
                                throw new TorroZoSecurityException(
                                    "cannot save a file item with unspecified storage type");
                        }

                        //with the above information, we can have a default mechanism where associated files use simple storage patterns like below.
                        fileItem.DirectAccessDomain = storageEndpointUri;
                        // The values chosen by the switch are applied here, after the path rewrite
                        // and before the save.
                        fileItem.IsPublic = isPublic;
                        // we have set all information we need. now we save the file item
                        fileItem = await FileItemCommand.CreateFileItemAsync(fileItem, fileItemAssociationData);
                        if (fileItem?.Id > 0)
                        {
                            //save the file to storage
                            result.Add(fileItem);

                            // Folders get metadata only and are never posted to storage; for
                            // files, the else branch uploads file.Data to the DirectAccessPath set
                            // above.
                            if (file.IsDirectory)
                            {
                                if (file.Children?.Count > 0)
                                {
                                    // The association is deep-copied through a JSON round trip, so
                                    // setting the parent and subfolder for the children does not
                                    // change the object still used for the remaining siblings in
                                    // this loop.
                                    var parentFileItemData = fileItemAssociationData?.JsonSerialize(true)
                                        ?.JsonDeserialize<FileItemAssociationData>(true);
                                    parentFileItemData.ParentFileItemId = fileItem.Id;
                                    // The children's subfolder is the folder's path with the base
                                    // path removed and slashes trimmed, for example base "p" and
                                    // folder path "p/docs" give "docs".
                                    parentFileItemData.SubFolderPath = fileItem.DirectAccessPath.Replace(predefinedStoragePath, string.Empty).Trim('/');

                                    // upload all the children first before uploading parent shell item
                                    if ((await CreateFileItemsAsync(file.Children, parentFileItemData))?.Count() > 0)
                                    {
                                        // This is logged only when the recursive call created at
                                        // least one child item.
                                        OeCore.LogInformation(
                                            $"Identified folder created. Subfolder items will be uploaded accordingly. \n\t storage type: {(int) fileItemAssociationData.StorageType} \n\t path: {predefinedStoragePath} \n\t file size:{file.Data?.Length}");
                                    }
                                }
                            }
                            else
                            {
                                //file is not a folder. so proceed with shell item uploading
                                OeCore.LogInformation(
                                    $"Uploading generic file to Azure storage. \n\t storage type: {(int) fileItemAssociationData.StorageType} \n\t path: {predefinedStoragePath} \n\t file size:{file.Data?.Length}");
                                // now upload the item
                                await storage
                                    ?.PostAsync<System.IO.Stream>(fileItem.DirectAccessPath, file.Data);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Splits on both slash kinds and trims each segment, so "a/ .. /b" and "a\..\b" both
        /// match; null or empty paths return false, and segments such as "..." or "a..b" are not
        /// treated as parent references.
        /// </summary>
        private static bool HasParentSegment(string path)
        {
            return path != null && path.Split('/', '\\').Any(segment => segment.Trim() == "..");
        }

        /// <summary>
        /// Picks the backend with OeCore.GetStorage for the item's storage type. When no backend is
        /// returned, the null-conditional leaves data null and the method returns null without
        /// awaiting. A null or zero-length stream also returns null, so a missing file and an empty
        /// file look the same to the caller.
        /// </summary>
        public static async Task<string> GetFileItemTextContentAsync(FileItem fileItem)
        {
            var data = OeCore.GetStorage(fileItem.StorageType)
                ?.GetAsync<System.IO.MemoryStream>(fileItem.DirectAccessPath);
            if (data == null)
            {
                return null;
            }

            // The download is awaited inside the using block, so the MemoryStream is disposed once
            // its text has been read.
            using (var stream = await data)
            {
                if (stream != null && stream.Length > 0)
                {
                    return stream.GetStringFromStream();
                }
            }

            return null;
        }

        /// <summary>
        /// A null collection or a missing owner returns an empty collection without calling the
        /// store.
        /// </summary>
        public static Task<FileItemCollection> UpdateFileItemAssociationsAsync(
            FileItemCollection mediaFiles,
            FileItemAssociationData fileItemAssociationData)
        {
            if (mediaFiles?.Count >= 0 &&
                fileItemAssociationData?.OwnerAccountId > 0)
            {
                return FileItemCommand.UpdateFileItemAssociationsAsync(mediaFiles,
                    fileItemAssociationData);
            }

            return Task.FromResult(new FileItemCollection());
        }

        /// <summary>
        /// The query goes straight to the store with no checks of its own.
        /// </summary>
        public static Task<ImportExportFileItemCollection> GetImportExportFileItemList(ImportExportFileItemQuery query)
        {
            return FileItemCommand.GetImportExportFileItemList(query);
        }

        /// <summary>
        /// Runs synchronously and passes the id to the store without checking it, marking the start
        /// of an import or export run.
        /// </summary>
        public static void UpdateImortExportStart(long fileItemId)
        {
            FileItemCommand.UpdateImortExportStart(fileItemId);
        }

        /// <summary>
        /// Records the outcome of an import or export run, with an optional execution log that
        /// defaults to null.
        /// </summary>
        public static void UpdateImortExportEnd(long fileItemId, ImportExportFileResult ret,string lastExecutionLog = null)
        {
            FileItemCommand.UpdateImortExportEnd(fileItemId, ret, lastExecutionLog);
        }

        /// <summary>
        /// Reads the header row and up to exampleRecords data rows. A null reader or an empty base
        /// stream returns null; otherwise a snapshot is returned even when the file holds only a
        /// header. For example, exampleRecords 5 gives 5 rows for a 12-row file and 3 for a 3-row
        /// file. The StreamReader stays open for the caller.
        /// </summary>
        public static CsvFileSnapshot GetCsvSnapshot(StreamReader streamReader, int exampleRecords = 5)
        {
            CsvFileSnapshot result = null;
            if (streamReader != null)
            {
                if (streamReader.BaseStream?.Length > 0)
                {
                    // Rewinds only when the reader reports it has consumed everything, so a
                    // snapshot can still be taken after an earlier full read.
                    if (streamReader.EndOfStream)
                    {
                        streamReader.BaseStream.Position = 0;
                    }

                    // The true argument leaves streamReader open after the CsvReader is disposed.
                    using (var reader = new CsvReader(streamReader, CultureInfo.InvariantCulture, true))
                    {
                        // The first Read loads the header row and ReadHeader registers it as
                        // HeaderRecord; data rows begin with the next Read.
                        reader.Read();
                        reader.ReadHeader();

                        var i = 0;


                        result = new CsvFileSnapshot
                        {
                            Headers = reader.HeaderRecord?.ToList(),
                            Records = new List<string[]>()
                        };
                        // Read runs before the counter check, so once the limit is reached one
                        // more row is consumed before the loop stops.
                        while (reader.Read() && i < exampleRecords)
                        {
                            try
                            {
                                // Parser.Record holds the current row's raw fields; a row that
                                // throws while being added is skipped and does not count toward
                                // the limit.
                                result.Records.Add(reader.Parser.Record);
                                i++;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
