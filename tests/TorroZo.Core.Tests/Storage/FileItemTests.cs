/*
 * Tests the file item manager. The tests cover storing a file with its content and finding it by
 * id, by path and in a listing, replacing its content and name, and refusing a folder with data, a
 * path with "..", or an undefined storage type. They also cover seeding default site CSS and JS
 * files on the first listing, building a folder tree with derived paths, parent chains and
 * association links, and the status and log of an import/export record together with CSV sampling.
 */
using TorroZo.Common.Storage;
using TorroZo.Core.Storage;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Storage;

public class FileItemTests
{
    /// <summary>
    /// Wraps UTF-8 text in a stream that serves as file content throughout the tests.
    /// </summary>
    private static MemoryStream Text(string s) => new(System.Text.Encoding.UTF8.GetBytes(s));

    [Fact]
    public async Task FileIsStoredInBlobStorageAndFoundByIdPathAndList()
    {
        var account = TestHost.NewId();
        var data = Text("hello blob");
        var item = await FileItemManager.CreateFileItemAsync(new FileItem
        {
            AccountId = account, Name = "a.txt", FileSize = data.Length, FileType = FileType.GenericFile,
            StorageType = StorageType.BizGeneric, DirectAccessPath = $"t/{account}/a.txt"
        }, data);
        // A created item is expected to be Active without the caller setting a status.
        Assert.Equal(EntityStatus.Active, item.Status);
        Assert.Equal("hello blob", await FileItemManager.GetFileItemTextContentAsync(await FileItemManager.GetFileItemAsync(item.Id)));
        Assert.Equal(item.Id, (await FileItemManager.GetFileItemByPath(account, StorageType.BizGeneric, $"t/{account}/a.txt")).Id);
        Assert.Single(await FileItemManager.GetFileItemsAsync(0, 10, new FileItemAssociationData { OwnerAccountId = account, StorageType = StorageType.BizGeneric }));

        item.Name = "b.txt";
        // Updating with a new stream is expected to replace the stored content as well as the
        // name.
        await FileItemManager.UpdateFileItemAsync(item, Text("changed"));
        Assert.Equal("changed", await FileItemManager.GetFileItemTextContentAsync(item));
        Assert.Equal("b.txt", (await FileItemManager.GetFileItemAsync(item.Id)).Name);

        // A Folder sent with content is expected to be refused with null rather than an exception.
        Assert.Null(await FileItemManager.CreateFileItemAsync(new FileItem { AccountId = account, Name = "f", FileSize = 1, FileType = FileType.Folder, StorageType = StorageType.BizGeneric }, Text("x")));
        // A DirectAccessPath containing ".." is expected to raise a security exception.
        await Assert.ThrowsAsync<TorroZoSecurityException>(() => FileItemManager.CreateFileItemAsync(new FileItem
            { AccountId = account, Name = "x", FileSize = 1, FileType = FileType.GenericFile, StorageType = StorageType.Test, DirectAccessPath = "a/../b" }, Text("x")));
        // The NotDefined storage type is refused the same way, even without a path.
        await Assert.ThrowsAsync<TorroZoSecurityException>(() => FileItemManager.CreateFileItemAsync(new FileItem
            { AccountId = account, Name = "x", FileSize = 1, FileType = FileType.GenericFile, StorageType = StorageType.NotDefined }, Text("x")));
    }

    [Fact]
    public async Task FirstSiteCssListingSeedsTheDefaultSiteFiles()
    {
        var account = TestHost.NewId();
        var query = new FileItemAssociationData { OwnerAccountId = account, StorageType = StorageType.SiteCss, SiteId = account };
        // The site has no SiteCss files yet, so the first listing is expected to create four
        // default files in this order. SiteId reuses the account id.
        var seeded = await FileItemManager.GetFileItemsAsync(0, 10, query);
        Assert.Equal(["oe-master.css", "oe-master.js", "oe-custom.js", "oe-custom.css"], seeded.Select(f => f.Name));
        // The second seeded file, "oe-master.js", is expected to hold the default master script
        // comment.
        Assert.Equal("//default master js file", await FileItemManager.GetFileItemTextContentAsync(seeded[1]));
        // A second listing is expected to still give four files, so the seeding happens only once.
        Assert.Equal(4, (await FileItemManager.GetFileItemsAsync(0, 10, query)).Count);
    }

    [Fact]
    public async Task FileTreeIsCreatedWithParentsAndAssociations()
    {
        var account = TestHost.NewId();
        var tree = new List<FileData>
        {
            new() { FileName = "img", IsDirectory = true, Children = [new() { FileName = "logo.svg", Length = 5, Data = Text("<svg>") }] }
        };
        // Only the top-level "img" folder is expected back. Its child is found through
        // ParentFileItemId.
        var created = await FileItemManager.CreateFileItemsAsync(tree, new FileItemAssociationData { OwnerAccountId = account, StorageType = StorageType.SiteThemes, SiteId = 3 });
        var folder = Assert.Single(created);
        var logo = Assert.Single(await FileItemManager.GetFileItemsAsync(0, 0, new FileItemAssociationData { OwnerAccountId = account, StorageType = StorageType.SiteThemes, ParentFileItemId = folder.Id }));
        // The path is expected to be built from the site id and the tree: "sites/" then 3, then
        // "img", then "logo.svg".
        Assert.Equal("sites/3/img/logo.svg", logo.DirectAccessPath);
        Assert.Equal("<svg>", await FileItemManager.GetFileItemTextContentAsync(logo));
        // The parents are expected to run from the top down and to include the item itself: the
        // folder, then the logo.
        Assert.Equal([folder.Id, logo.Id], (await FileItemManager.GetFileItemParents(logo.Id)).Select(f => f.Id));
        // A tree entry named ".." is expected to be refused with a security exception.
        await Assert.ThrowsAsync<TorroZoSecurityException>(() => FileItemManager.CreateFileItemsAsync([new() { FileName = ".." }],
            new FileItemAssociationData { OwnerAccountId = account, StorageType = StorageType.SiteThemes }));

        var link = new FileItemAssociationData { OwnerAccountId = account, StorageType = StorageType.WebsiteMediaBank, SiteId = 3, SiteContentId = 9 };
        // Linking the logo to site 3, content 9 in the media bank returns the one linked item.
        // Passing an empty list for the same link is expected to clear it, so the listing after
        // that is empty.
        Assert.Single(await FileItemManager.UpdateFileItemAssociationsAsync([logo], link));
        Assert.Equal(logo.Id, Assert.Single(await FileItemManager.GetFileItemsAsync(0, 0, link)).Id);
        Assert.Empty(await FileItemManager.UpdateFileItemAssociationsAsync([], link));
        Assert.Empty(await FileItemManager.GetFileItemsAsync(0, 0, link));
    }

    [Fact]
    public async Task ImportExportRecordIsListedStartedEndedAndCsvIsSampled()
    {
        var account = TestHost.NewId();
        var record = await EntityStore.InsertAsync(new ImportExportFileItem { AccountId = account, EntityFullClassName = "TorroZo.Common.Users.Contact" });
        // The start marks the record Running. The end stores the result and the log text that the
        // list read then shows.
        FileItemManager.UpdateImortExportStart(record.Id);
        Assert.Equal(ImportExportFileResult.Running, (await FileItemManager.GetImportExportFileItemAsync(record.Id)).Result);
        FileItemManager.UpdateImortExportEnd(record.Id, ImportExportFileResult.Succeeded, "2 rows");
        var ended = Assert.Single(await FileItemManager.GetImportExportFileItemList(new ImportExportFileItemQuery { AccountId = account }));
        Assert.Equal((ImportExportFileResult.Succeeded, "2 rows"), (ended.Result, ended.LastExecutionLog));

        var csvReader = new StreamReader(Text("Name,Email\na,1\nb,2\nc,3\nd,4"));
        // With a limit of 1, only the first data row follows the headers. The reader is expected
        // to stay open afterwards.
        var snapshot = FileItemManager.GetCsvSnapshot(csvReader, 1);
        Assert.Equal(["Name", "Email"], snapshot.Headers);
        Assert.Equal([["a", "1"]], snapshot.Records);
        Assert.True(csvReader.BaseStream.CanRead);
    }
}
