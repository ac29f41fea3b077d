// The library's example: loads the settings, creates an account and a tax category through the
// managers, lists them and prints what the database returned.
using TorroZo;
using TorroZo.Common;
using TorroZo.Common.Accounts;
using TorroZo.Core.Accounts;
using TorroZo.Core.Taxes;

TorroZo.OeCore.Initialize(Path.Combine(AppContext.BaseDirectory, "settings.json"));

var account = await AccountManager.CreateAccountAsync(new TorroZoAccount
{
    Name = $"Example Shop {DateTime.UtcNow:HHmmss}", AccountType = TorroZoAccountType.Business, Status = EntityStatus.Active
});
Console.WriteLine($"Created account {account.Id}: {account.Name}");

// The first listing of an account's tax categories seeds its "Default" category.
foreach (var category in await TaxCategoryManager.GetTaxCategoriesAsync(account.Id))
    Console.WriteLine($"Tax category {category.Id}: {category.Name} ({category.Status})");

var accounts = await AccountManager.FetchAccountsAsync(0, 5, "Example Shop", "name desc");
Console.WriteLine($"{accounts.TotalRecordsCount} example accounts; the latest:");
foreach (var item in accounts)
    Console.WriteLine($"  {item.Id}: {item.Name} [{item.AccountType}]");
