/*
 * Stores file records, finds them by id, path or folder, and keeps the links between files and
 * site content as separate FileItemAssociation rows. The folder query and the link update both use
 * Associations. It matches a link on owner, storage type, site, content and the feature-image
 * flag, so a content's feature image and its media files are separate sets. Import/export items
 * are read newest id first, and their run state is set at the start and end of a run through
 * Update, which blocks until the change finishes.
 */
using TorroZo.Common.Storage;

namespace TorroZo.Data.Storage;

public static class FileItemCommand
{
    public static Task<FileItem> CreateFileItemAsync(FileItem fileItem, FileItemAssociationData associationData, bool regenerateCache = true) =>
        EntityStore.InsertAsync(fileItem);

    public static Task<FileItem> UpdateFileItemAsync(FileItem fileItem) => EntityStore.UpdateAsync(fileItem);
    public static Task<FileItem> GetFileItemAsync(long id) => EntityStore.GetAsync<FileItem>(id);

    public static async Task<FileItem> GetFileItemByPath(long accountId, StorageType storageType, string directAccessPath) =>
        (await EntityStore.ListAsync<FileItem>(f => f.AccountId == accountId && f.StorageType == storageType && f.DirectAccessPath == directAccessPath))
        .FirstOrDefault();

    /// <summary>The account's files of the type and site under the parent folder (0 = root), or those linked to the site content.</summary>
    public static async Task<FileItemCollection> GetFileItemsAsync(int pageIndex, int pageSize, FileItemAssociationData request, string searchNameKeywords)
    {
        // With a content id, linked holds the ids of the files linked to that content, and the
        // type, site and folder filters are then skipped. Otherwise linked stays null and the ??
        // falls through to those filters.
        var linked = request.SiteContentId > 0 ? (await Associations(request)).Select(a => a.FileItemId).ToHashSet() : null;
        // The account and name filters apply in both cases. ParentFileItemId is matched exactly,
        // so 0 lists only root items, and no ordering is applied before paging.
        return (await EntityStore.ListAsync<FileItem>(f => f.AccountId == request.OwnerAccountId && f.Name.MatchesKeywords(searchNameKeywords) &&
                (linked?.Contains(f.Id) ?? ((request.StorageType == StorageType.NotDefined || f.StorageType == request.StorageType) &&
                                            (request.SiteId <= 0 || f.SiteId == request.SiteId) && f.ParentFileId == request.ParentFileItemId))))
            .Page<FileItem, FileItemCollection>(pageIndex, pageSize);
    }

    private static Task<List<FileItemAssociation>> Associations(FileItemAssociationData d) =>
        EntityStore.ListAsync<FileItemAssociation>(a => a.OwnerAccountId == d.OwnerAccountId && a.StorageType == d.StorageType &&
            a.SiteId == d.SiteId && a.SiteContentId == d.SiteContentId && a.IsSiteContentFeatureImage == d.IsSiteContentFeatureImage);

    /// <summary>Replaces the files linked to the site content (an empty collection clears them); returns the files now linked.</summary>
    public static async Task<FileItemCollection> UpdateFileItemAssociationsAsync(FileItemCollection files, FileItemAssociationData d)
    {
        // All current links of this content and flag are deleted first, so the passed collection
        // becomes the complete new set, and an empty collection leaves none.
        await EntityStore.DeleteManyAsync<FileItemAssociation>((await Associations(d)).Select(a => a.Id));
        var result = new FileItemCollection();
        // Null entries and ids of 0 or less are skipped without any error.
        foreach (var file in files.Where(f => f?.Id > 0))
        {
            var stored = await GetFileItemAsync(file.Id);
            // The stored record is checked, not the passed one. A file that is not found, or that
            // belongs to another account, gets no link and is left out of the result.
            if (stored?.AccountId != d.OwnerAccountId) continue;
            await EntityStore.InsertAsync(new FileItemAssociation
            {
                FileItemId = stored.Id, OwnerAccountId = d.OwnerAccountId, StorageType = d.StorageType, SiteId = d.SiteId,
                SiteContentId = d.SiteContentId, IsSiteContentFeatureImage = d.IsSiteContentFeatureImage
            });
            result.Add(stored);
        }

        // The total counts only the files actually linked, which can be fewer than were passed in.
        result.TotalRecordsCount = result.Count;
        return result;
    }

    public static Task<ImportExportFileItem> GetImportExportFileItemAsync(long id) => EntityStore.GetAsync<ImportExportFileItem>(id);

    public static async Task<ImportExportFileItemCollection> GetImportExportFileItemList(ImportExportFileItemQuery query) =>
        (await EntityStore.ListAsync<ImportExportFileItem>(i => (query.AccountId <= 0 || i.AccountId == query.AccountId) &&
            (query.Result == null || i.Result == query.Result)))
        .OrderByDescending(i => i.Id).Page<ImportExportFileItem, ImportExportFileItemCollection>(query.PageIndex, query.PageSize);

    /// <summary>
    /// Starting a run clears the previous end time, so a running item shows no end.
    /// </summary>
    public static void UpdateImortExportStart(long id) => Update(id, i =>
    {
        i.Result = ImportExportFileResult.Running;
        i.LastExecutionStartOnUtc = DateTime.UtcNow;
        i.LastExecutionEndOnUtc = null;
    });

    public static void UpdateImortExportEnd(long id, ImportExportFileResult result, string lastExecutionLog) => Update(id, i =>
    {
        i.Result = result;
        i.LastExecutionEndOnUtc = DateTime.UtcNow;
        i.LastExecutionLog = lastExecutionLog;
    });

    /// <summary>
    /// Waits for the store change on the calling thread, so both public update methods return only
    /// after the change task has finished.
    /// </summary>
    private static void Update(long id, Action<ImportExportFileItem> change) => EntityStore.ChangeAsync(id, change).GetAwaiter().GetResult();
}
