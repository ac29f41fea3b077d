/*
 * A postal address that may belong to an account, a customer and/or a contact through the owner
 * ids, with flags for billing, shipping or premises use and for being the default address of its
 * owners.
 */
namespace TorroZo.Common.Addresses;

public class Address : BaseEntity
{
    public string Name { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string AddressLine3 { get; set; }
    public string TownCity { get; set; }
    public string StateProvince { get; set; }
    public string CountryTwoLetterCode { get; set; }
    public string ContactFullName { get; set; }
    public string ContactPhoneNumber { get; set; }
    public string ZipPostcode { get; set; }
    public long CountryId { get; set; }
    public string Country { get; set; }
    public long OwnerAccountId { get; set; }
    public long OwnerCustomerId { get; set; }
    public long OwnerContactId { get; set; }
    public bool IsBillingAddress { get; set; }
    public bool IsShippingAddress { get; set; }
    public bool IsPremiseAddress { get; set; }
    public bool IsDefaultCustomerAddress { get; set; }
    public bool IsDefaultCustomerBillingAddress { get; set; }
    public bool IsDefaultCustomerShippingAddress { get; set; }
    public bool IsDefaultAccountAddress { get; set; }
    public bool IsDefaultContactAddress { get; set; }

    /// <summary>
    /// True when any owner id is positive, so OwnerCustomerId 9 alone gives true; with all three at
    /// 0 the address has no owner.
    /// </summary>
    public bool HasAtLeastOneOwner() => OwnerAccountId > 0 || OwnerCustomerId > 0 || OwnerContactId > 0;
}
