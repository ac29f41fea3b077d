using TorroZo.Common.Entities;
using TorroZo.Common.Marketing;
using TorroZo.Common.Storage;
using TorroZo.Common.Users;
using TorroZo.Core.Entities;
using TorroZo.Core.Entities.SystemEntityBuilders;

namespace TorroZo.Core.Tests.Entities;

public class EntityTests
{
    [Fact]
    public async Task CustomEntitiesAreStoredListedAndDeleted()
    {
        var account = TestHost.NewId();
        var entity = await CustomEntityManager.CreateCustomEntityAsync(new CustomEntity { AccountId = account, Name = "Fleet", CustomEntityType = CustomEntityType.Default });
        entity.Name = "Fleet 2";
        Assert.Equal("Fleet 2", (await CustomEntityManager.UpdateCustomEntityAsync(entity)).Name);
        Assert.Equal("Fleet 2", (await CustomEntityManager.GetCustomEntityAsync(entity.Id)).Name);
        Assert.Single(await CustomEntityManager.GetCustomEntitiesAsync(0, 10, null, account, 0));
        Assert.Empty(await CustomEntityManager.GetCustomEntitiesAsync(0, 10, null, 0, 0));
        Assert.True(await CustomEntityManager.DeleteCustomEntityAsync(entity.Id));
        Assert.Null(await CustomEntityManager.CreateCustomEntityAsync(new CustomEntity { AccountId = account }));
    }

    [Fact]
    public async Task CategoriesAreLinkedReplacedAndUnlinked()
    {
        var account = TestHost.NewId();
        var a = await EntityCategoryManager.CreateEntityCategoryAsync(new EntityCategory { AccountId = account, EntityType = EntityType.SiteContentCategory, Name = "News" });
        var b = await EntityCategoryManager.CreateEntityCategoryAsync(new EntityCategory { AccountId = account, EntityType = EntityType.SiteContentCategory, Name = "Blog" });
        Assert.Null(await EntityCategoryManager.CreateEntityCategoryAsync(new EntityCategory { AccountId = account }));
        var linked = await EntityCategoryManager.UpdateEntityCategoryByAssociationsAsync(account, EntityType.OSite, 5, EntityType.SiteContent, 77,
            [new EntityCategoryAssociation { EntityId = 77, EntityCategoryId = a.Id }, new EntityCategoryAssociation { EntityId = 77, EntityCategoryId = b.Id }]);
        Assert.Equal(2, linked.Count);
        await EntityCategoryManager.UpdateEntityCategoryByAssociationsAsync(account, EntityType.OSite, 5, EntityType.SiteContent, 77,
            [new EntityCategoryAssociation { EntityId = 77, EntityCategoryId = b.Id }]);
        Assert.Equal("Blog", Assert.Single(await EntityCategoryManager.GetEntityCategoriesAsync(EntityType.SiteContentCategory, account, 77)).Name);
        Assert.True(await EntityCategoryManager.DeleteEntityCategoryByAssociationAsync(EntityType.OSite, new EntityCategoryAssociation { EntityId = 5, EntityCategoryId = b.Id },
            EntityType.SiteContent, new EntityCategoryAssociation { EntityId = 77, EntityCategoryId = b.Id }));
        Assert.Empty(await EntityCategoryManager.GetEntityCategoriesAsync(EntityType.SiteContentCategory, account, 77));
        a.Name = "World";
        Assert.Equal("World", (await EntityCategoryManager.UpdateEntityCategoryAsync(a)).Name);
        Assert.Equal(2, (await EntityCategoryManager.GetEntityCategoriesAsync(EntityType.SiteContentCategory, account)).Count);
        Assert.True(await EntityCategoryManager.DeleteEntityCategoryAsync(a.Id));
        Assert.False(await EntityCategoryManager.DeleteEntityCategoryAsync(a.Id));
    }

    [Fact]
    public async Task FieldGroupsAreStoredAndListed()
    {
        var account = TestHost.NewId();
        var group = await EntityFieldGroupManager.CreateGroupAsync(new EntityFieldGroup { AccountId = account, EntityType = EntityType.Product, EntityId = 9, Name = "Size" });
        group.Name = "Sizes";
        Assert.Equal("Sizes", (await EntityFieldGroupManager.UpdateGroupAsync(group)).Name);
        Assert.Single(await EntityFieldGroupManager.GetGroupsAsync(0, 0, EntityType.Product, account, 9));
        Assert.Empty(await EntityFieldGroupManager.GetGroupsAsync(0, 0, EntityType.None, account, 9));
        Assert.True(await EntityFieldGroupManager.DeleteGroupAsync(group.Id));
    }

    [Fact]
    public async Task FieldDefinitionsNeedALoadedTypeAndAreFoundByTheirRecord()
    {
        var (account, reference) = (TestHost.NewId(), TestHost.NewId());
        var theirs = await EntityFieldManager.CreateFieldAsync(new EntityField { AccountId = TestHost.NewId(), EntityType = EntityType.Product, GroupEntityType = EntityType.Product, GroupEntityId = 42, EntityIdReference = reference, Name = "Theirs" });
        var field = await EntityFieldManager.CreateFieldAsync(new EntityField { AccountId = account, EntityType = EntityType.Product, GroupEntityType = EntityType.Product, GroupEntityId = 42, EntityIdReference = reference, Name = "Colour" });
        Assert.True(field.Id > 0);
        Assert.Null(await EntityFieldManager.CreateFieldAsync(new EntityField { AccountId = account, EntityType = EntityType.None, GroupEntityType = EntityType.Product, Name = "x" }));
        Assert.Null(await EntityFieldManager.CreateFieldAsync(new EntityField { AccountId = account, EntityType = EntityType.Product, GroupEntityType = EntityType.None, Name = "x" }));
        (field.Name, field.Id) = ("Color", 0);
        field.Id = (await EntityFieldManager.UpdateFieldAsync(field)).Id;
        Assert.Equal("Theirs", (await EntityFieldManager.GetFieldAsync(theirs.Id)).Name);
        Assert.Equal("Color", Assert.Single(await EntityFieldManager.GetFieldsAsync(account, entityType: EntityType.Product, groupEntityId: 42)).Name);
        Assert.Equal("Color", (await EntityFieldManager.GetFieldAsync(field.Id)).Name);
        Assert.False(await EntityFieldManager.DeleteEntityFieldAsync(field.Id, accountId: account + 1));
        Assert.True(await EntityFieldManager.DeleteEntityFieldAsync(field.Id, accountId: account));
        var other = await EntityFieldManager.CreateFieldAsync(new EntityField { AccountId = account, EntityType = EntityType.Product, GroupEntityType = EntityType.Product, Name = "Size" });
        Assert.True(await EntityFieldManager.DeleteFieldAsync(other.Id));
    }

    [Fact]
    public async Task FieldValuesAreUpsertedAllOrNothing()
    {
        var account = TestHost.NewId();
        var value = await EntityFieldValueManager.CreateValueAsync(new EntityFieldValue { AccountId = account, EntityType = EntityType.Product, EntityId = 3, EntityFieldId = 8, Value = "Red" });
        value.Value = "Blue";
        Assert.Equal("Blue", (await EntityFieldValueManager.UpdateValueAsync(value)).GetValue<string>());
        var bulk = new EntityFieldValueCollection { value, new() { AccountId = account, EntityType = EntityType.Product, EntityId = 3, EntityFieldId = 8, Value = "Green" } };
        Assert.Equal(2, (await EntityFieldValueManager.UpdateValuesAsync(bulk)).Count);
        Assert.True(bulk[1].Id > 0);
        Assert.Empty(await EntityFieldValueManager.UpdateValuesAsync([new EntityFieldValue { Value = "no field" }, value]));
        Assert.Equal(2, (await EntityFieldValueManager.GetValuesAsync(0, 0, EntityType.Product, account, 3)).Count);
        Assert.True(await EntityFieldValueManager.DeleteValueAsync(value.Id));
        Assert.Single(await EntityFieldValueManager.GetValuesAsync(0, 0, EntityType.Product, account, 3));
    }

    [Fact]
    public async Task ContactIsCreatedFromACsvRowThenUpdatedAndSoftDeleted()
    {
        var account = TestHost.NewId();
        var config = new ImportExportConfig
        {
            CsvHeaderMappers = [new("FirstName", "First"), new("PrimaryEmail", "Mail"), new("Unknown", "Mail"), new("LastName", "Last")],
            EntityAssociations = [new("AssociatedCustomerId", "Customer"), new("AssociatedLeadId", "")]
        };
        using var csv = new CsvHelper.CsvReader(new StringReader("First,Last,Mail,Customer\n\"\"\"Ann\"\"\",,\"\"\"ann@example.com\"\"\",12\n"),
            System.Globalization.CultureInfo.InvariantCulture);
        csv.Read();
        csv.ReadHeader();
        csv.Read();
        var id = await SystemEntityManager.CreateEntityRecordAsync(typeof(Contact), account, config.GenerateCsvRowFieldValues(csv),
            config.GenerateCsvRowFieldAssociationValues(csv));
        var contact = await TorroZo.Core.Users.ContactManager.GetContactAsync(id);
        Assert.Equal(("Ann", "ann@example.com", 12L, EntityStatus.InActive, account), (contact.FirstName, contact.PrimaryEmail, contact.AssociatedCustomerId, contact.Status, contact.OwnerAccountId));
        var builder = new ContactSystemEntityBuilder();
        contact.LastName = "Lee";
        Assert.Equal("Lee", ((Contact)await builder.UpdateSystemEntityAsync(contact)).LastName);
        Assert.True(await builder.DeleteSystemEntityAsync(id));
        Assert.Equal(EntityStatus.Deleted, (await TorroZo.Core.Users.ContactManager.GetContactAsync(id)).Status);
        Assert.Single(await TorroZo.Core.Users.ContactManager.GetContactsAsync(0, 10, account, searchKeywords: "lee"));

        Assert.Equal(-1, await SystemEntityManager.CreateEntityRecordAsync(typeof(Contact), account, [new("LastName", "\"NoFirst\"")], []));
        Assert.Equal(-1, await SystemEntityManager.CreateEntityRecordAsync(typeof(EntityCategory), account, [], []));
        Assert.Equal(-1, await SystemEntityManager.CreateEntityRecordAsync(typeof(Contact), 0, [], []));
    }

    [Fact]
    public async Task LeadAndTargetAreCreatedFromCsvValuesThenSoftDeleted()
    {
        var account = TestHost.NewId();
        var leadId = await SystemEntityManager.CreateEntityRecordAsync(typeof(Lead), account, [new("FirstName", "\"Bo\""), new("Name", "\"Bo Ltd\"")], []);
        var targetId = await SystemEntityManager.CreateEntityRecordAsync(typeof(Target), account, [new("Name", "\"Shop\"")], []);
        var lead = await TorroZo.Core.Marketing.LeadManager.GetLeadAsync(leadId);
        Assert.Equal(("Bo Ltd", EntityStatus.Incomplete), (lead.Name, lead.Status));
        lead.Name = "Bo Inc";
        Assert.Equal("Bo Inc", ((Lead)await new LeadSystemEntityBuilder().UpdateSystemEntityAsync(lead)).Name);
        Assert.True(await new LeadSystemEntityBuilder().DeleteSystemEntityAsync(leadId));
        var target = await TorroZo.Core.Marketing.TargetManager.GetTargetAsync(targetId);
        Assert.Equal(EntityStatus.Incomplete, target.Status);
        Assert.NotNull(await new TargetSystemEntityBuilder().UpdateSystemEntityAsync(target));
        Assert.True(await new TargetSystemEntityBuilder().DeleteSystemEntityAsync(targetId));
        Assert.Equal(EntityStatus.Deleted, (await TorroZo.Core.Marketing.TargetManager.GetTargetAsync(targetId)).Status);
        Assert.False(await new TargetSystemEntityBuilder().DeleteSystemEntityAsync(targetId + 100000));
    }
}
