/*
 * Checks address ids, country and owner before calling the address command layer, and finds or
 * creates a customer's default address for a purpose. The default lookup loads the customer's own
 * addresses once and may save a premise flag on one of them. It then falls back from purpose
 * defaults to purpose categories, and finally copies the premise address into a new customer
 * address. Create and update need a positive country id and at least one owner.
 */
using TorroZo.Common.Addresses;
using TorroZo.Data.Addresses;



namespace TorroZo.Core.Addresses;

public static class AddressManager
{
    public static async Task<AddressCollection> GetAddressesAsync(AddressQuery filters)
    {
        return await AddressCommand.GetAddressesAsync(filters);
    }

    public static async Task<Address> GetCustomerDefaultAddressAsync(long customerId,
        AddressPurpose addressPurpose)
    {
        var addresses = await GetAddressesAsync(new AddressQuery
        {
            OwnerCustomerId = customerId,
            CustomerAddressOnly = true
        });

        // Other matches the general customer default flag, while Shipping matches only
        // IsDefaultCustomerShippingAddress.
        var defaultPurposeAddress = addresses?.FirstOrDefault(item =>

            addressPurpose == AddressPurpose.Billing ? item.IsDefaultCustomerBillingAddress
            : addressPurpose == AddressPurpose.Shipping ? item.IsDefaultCustomerShippingAddress
            : addressPurpose == AddressPurpose.Other && item.IsDefaultCustomerAddress);

        // The first address flagged premise, or flagged neither billing nor shipping, becomes the
        // premise candidate.
        var defaultPremiseAddress = addresses?.FirstOrDefault(item =>
            item.IsPremiseAddress || (!item.IsBillingAddress && !item.IsShippingAddress));

        // An unflagged candidate is marked and saved before any return, so even a successful
        // purpose lookup can write; the update result is ignored.
        if (defaultPremiseAddress is {Id: > 0, IsPremiseAddress: false})
        {
            defaultPremiseAddress.IsPremiseAddress = true;
            await UpdateAddressAsync(defaultPremiseAddress);
        }

        if (defaultPurposeAddress?.Id > 0)
        {
            return defaultPurposeAddress;
        }

        // begin categorized addresses
        defaultPurposeAddress = (addresses ?? new()).FirstOrDefault(item =>
            addressPurpose == AddressPurpose.Billing ? item.IsBillingAddress
            : addressPurpose == AddressPurpose.Shipping ? item.IsShippingAddress
            : item.IsPremiseAddress);

        if (defaultPurposeAddress?.Id > 0)
        {
            return defaultPurposeAddress;
        }

        if (!(defaultPremiseAddress?.Id > 0))
        {
            return null;
        }

        // The premise object from the fetched list is reused as a template. Its id is reset so it
        // is created as a new record, its name is cleared and its owner is set to this customer,
        // while its other fields and flags are kept.
        defaultPremiseAddress.Id = 0;
        defaultPremiseAddress.Name = default;
        defaultPremiseAddress.OwnerCustomerId = customerId;

        defaultPremiseAddress.IsDefaultAccountAddress = false;
        defaultPremiseAddress.IsDefaultContactAddress = false;
        defaultPremiseAddress.IsDefaultCustomerAddress = true;

        if (addressPurpose == AddressPurpose.Billing)
        {
            defaultPremiseAddress.IsBillingAddress = true;
            defaultPremiseAddress.IsDefaultCustomerBillingAddress = true;
        }

        if (addressPurpose == AddressPurpose.Other)
        {
            defaultPremiseAddress.IsPremiseAddress = true;
            defaultPremiseAddress.IsDefaultCustomerAddress = true;
        }

        if (addressPurpose == AddressPurpose.Shipping)
        {
            defaultPremiseAddress.IsShippingAddress = true;
            defaultPremiseAddress.IsDefaultCustomerShippingAddress = true;
        }

        // For example, a Shipping request from a customer whose only address is neither billing
        // nor shipping first saves that address as premise. It then creates a copy with the
        // shipping flags set, or returns null if the copy has no country or owner.
        return await CreateAddressAsync(defaultPremiseAddress);
    }

    public static Task<Address> CreateAddressAsync(Address address)
    {
        return address?.CountryId > 0 && address.HasAtLeastOneOwner()
            ? AddressCommand.CreateAddressAsync(address)
            : Task.FromResult<Address>(null);
    }

    public static Task<Address> UpdateAddressAsync(Address address)
    {
        return address is {Id: > 0, CountryId: > 0} && address.HasAtLeastOneOwner()
            ? AddressCommand.UpdateAddressAsync(address)
            : Task.FromResult<Address>(null);
    }

    public static Task<bool> DeleteAddressAsync(long addressId, long deleteFromOwnerAccountId = 0,
        long deleteFromOwnerCustomerId = 0,
        long deleteFromOwnerContactId = 0)
    {
        if (addressId <= 0)
        {
            return Task.FromResult(false);
        }

        return AddressCommand.DeleteAddressAsync(addressId, deleteFromOwnerAccountId, deleteFromOwnerCustomerId,
            deleteFromOwnerContactId);
    }

    public static Task<Address> GetAddressAsync(long addressId)
    {
        if (addressId <= 0)
        {
            return Task.FromResult<Address>(null);
        }

        return AddressCommand.GetAddressAsync(addressId);
    }
}
