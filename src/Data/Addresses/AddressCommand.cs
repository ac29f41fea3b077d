/*
 * Stores addresses and lists them by owner. Deleting either removes the address outright or only
 * detaches the given owners, and an address is removed only once it has no owner left.
 */
using TorroZo.Common.Addresses;

namespace TorroZo.Data.Addresses;

public static class AddressCommand
{
    /// <summary>
    /// A null query or a non-positive owner id skips the owner filter. CustomerAddressOnly set to
    /// true keeps only addresses whose customer owner is positive.
    /// </summary>
    public static async Task<AddressCollection> GetAddressesAsync(AddressQuery query) =>
        (await EntityStore.ListAsync<Address>(a =>
            (query == null || query.OwnerCustomerId <= 0 || a.OwnerCustomerId == query.OwnerCustomerId) &&
            (query?.CustomerAddressOnly != true || a.OwnerCustomerId > 0))).ToCollection<Address, AddressCollection>();

    public static Task<Address> CreateAddressAsync(Address address) => EntityStore.InsertAsync(address);
    public static Task<Address> UpdateAddressAsync(Address address) => EntityStore.UpdateAsync(address);
    public static Task<Address> GetAddressAsync(long id) => EntityStore.GetAsync<Address>(id);

    /// <summary>With no owner given the address is deleted; else only those owners are detached, and an address left with none is deleted.</summary>
    public static async Task<bool> DeleteAddressAsync(long id, long fromOwnerAccountId, long fromOwnerCustomerId, long fromOwnerContactId)
    {
        var address = await GetAddressAsync(id);
        // A missing address reports false and nothing is changed.
        if (address == null) return false;
        if (fromOwnerAccountId > 0 || fromOwnerCustomerId > 0 || fromOwnerContactId > 0)
        {
            // Each owner field is cleared only when it equals the given id. For example, with
            // customer 5 given, an address owned by account 3 and customer 5 loses only the
            // customer and keeps account 3.
            if (address.OwnerAccountId == fromOwnerAccountId) address.OwnerAccountId = 0;
            if (address.OwnerCustomerId == fromOwnerCustomerId) address.OwnerCustomerId = 0;
            if (address.OwnerContactId == fromOwnerContactId) address.OwnerContactId = 0;
            // When HasAtLeastOneOwner reports true after detaching, the address is updated instead
            // of deleted, and the result is true if the update returned a record.
            if (address.HasAtLeastOneOwner()) return await UpdateAddressAsync(address) != null;
        }

        // Reached when no owner id was given, or when detaching left no owner.
        return await EntityStore.DeleteAsync<Address>(id);
    }
}
