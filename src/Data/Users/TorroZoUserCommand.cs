/*
 * Manages users in EntityStore along with their linked contact and customer. Both create calls end
 * in InsertAsync, which rejects a name or email already in the account, stores or loads the
 * contact, inserts the user and then writes the user's id back onto the contact. Name lookups go
 * through Matches, whose name and email the caller must already have upper-cased. Changing calls
 * return a UserActionResult carrying the user, contact and customer, each read back by id.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Users;

namespace TorroZo.Data.Users;

/// <summary>Users with their contact and customer; a delete marks the user Deleted (or removes it from a member account or site).</summary>
public static class TorroZoUserCommand
{
    /// <summary>
    /// A user matches when it is not Deleted, is owned by or a member of the account, and equals
    /// the given name or email after upper-casing. An empty upperName or upperEmail never matches,
    /// so with both empty nothing is found.
    /// </summary>
    private static bool Matches(TorroZoUser u, long accountId, string upperName, string upperEmail) =>
        u.Status != EntityStatus.Deleted && (u.OwnerAccountId == accountId || u.MemberOfAccountIds.Contains(accountId))
        && ((upperName.IsNotNullOrEmpty() && u.Username?.ToUpperInvariant() == upperName)
            || (upperEmail.IsNotNullOrEmpty() && u.Email?.ToUpperInvariant() == upperEmail));

    /// <summary>
    /// contactId is read only when contact is null. A non-positive siteId or memberOfAccountId adds
    /// nothing.
    /// </summary>
    private static async Task<UserActionResult> InsertAsync(TorroZoUser user, long accountId, Contact contact,
        long contactId, long customerId, long siteId, long memberOfAccountId, string hashedPassword)
    {
        // Fails before storing anything on a null user, a non-positive account or a clash. For
        // example, a new "ann" clashes with an active member user "ANN" of the account.
        if (user == null || accountId <= 0 ||
            (await EntityStore.ListAsync<TorroZoUser>(u => Matches(u, accountId, user.Username?.ToUpperInvariant(), user.Email?.ToUpperInvariant()))).Count > 0)
            return new UserActionResult(UserActionResultDescriber.Failed);
        if (contact != null)
        {
            // A new contact keeps its own owner account if one is set. Its customer is always
            // overwritten, and becomes zero when customerId is zero.
            contact.OwnerAccountId = contact.OwnerAccountId > 0 ? contact.OwnerAccountId : accountId;
            contact.AssociatedCustomerId = customerId;
            contact.PrimaryEmail ??= user.Email;
            contact = await EntityStore.InsertAsync(contact);
        }
        else contact = await EntityStore.GetAsync<Contact>(contactId);

        user.OwnerAccountId = accountId;
        user.AssociatedContactId = contact?.Id ?? 0;
        // The given customer wins, else the contact's customer, else zero.
        user.AssociatedCustomerId = customerId > 0 ? customerId : contact?.AssociatedCustomerId ?? 0;
        user.AssociatedContactFirstName = contact?.FirstName;
        user.AssociatedContactLastName = contact?.LastName;
        // The owner account is never added as a membership, since ownership already counts in
        // Matches and DeleteAsync.
        if (memberOfAccountId > 0 && memberOfAccountId != accountId) user.MemberOfAccountIds.Add(memberOfAccountId);
        if (siteId > 0) user.SiteIds.Add(siteId);
        user.PasswordHash = hashedPassword;
        user.SecurityStamp = Guid.NewGuid().ToString("N");
        user.CreatedOnUtc = DateTime.UtcNow;
        if (user.Status == EntityStatus.Undefined) user.Status = EntityStatus.Active;
        user = await EntityStore.InsertAsync(user);
        // Done after the insert because the user's id is only known then.
        if (contact != null)
        {
            contact.AssociatedUserId = user.Id;
            contact.AssociatedUserEmail = user.Email;
            await EntityStore.UpdateAsync(contact);
        }

        return new UserActionResult(UserActionResultDescriber.Succeeded)
        {
            UserId = user.Id, User = user, Contact = contact,
            Customer = await EntityStore.GetAsync<Customer>(user.AssociatedCustomerId)
        };
    }

    /// <summary>
    /// Maps the creator's account, site and member account and the customer id onto InsertAsync;
    /// contactId is 0 here.
    /// </summary>
    public static Task<UserActionResult> CreateUserAsync(TorroZoUser user, long createdByAccountId, Contact contact,
        long createdByOSiteId, long createdAsMemberForAccountId, long createdAsContactForCustomerId, string hashedPassword) =>
        InsertAsync(user, createdByAccountId, contact, 0, createdAsContactForCustomerId, createdByOSiteId,
            createdAsMemberForAccountId, hashedPassword);

    /// <summary>Creates the contact and customer that are new (else uses the given ids), links them and adds the customer to the groups.</summary>
    public static async Task<UserActionResult> CreateUserForCustomerAsync(TorroZoUser user, long ownerAccountId,
        Contact newContact, Customer newCustomer, Address newAddress, long siteId, long forContactId, long forCustomerId,
        long[] customerGroupIds, string hashedPassword)
    {
        // A newCustomer wins and forCustomerId is then not read; with neither, nothing is stored.
        var customer = newCustomer != null ? null : await EntityStore.GetAsync<Customer>(forCustomerId);
        if (newCustomer == null && customer == null) return new UserActionResult(UserActionResultDescriber.Failed);
        if (newCustomer != null)
        {
            newCustomer.OwnerAccountId = ownerAccountId;
            newCustomer.CreatedOnUtc = DateTime.UtcNow;
            if (newCustomer.Status == EntityStatus.Undefined) newCustomer.Status = EntityStatus.Active;
            customer = newCustomer;
        }

        // Only a customer without an id is inserted, which is where a newCustomer gets its id.
        if (customer.Id <= 0) customer = await EntityStore.InsertAsync(customer);
        // The customer and its groups are stored before the user, so a failing InsertAsync, for
        // example on a duplicate name, leaves them in place.
        await TorroZo.Data.Customers.CustomerCommand.AddToGroupsAsync(customer.Id, customerGroupIds);
        // With memberOfAccountId 0 the user joins no other account.
        var result = await InsertAsync(user, ownerAccountId, newContact, forContactId, customer.Id, siteId, 0, hashedPassword);
        if (result.Result != UserActionResultDescriber.Succeeded) return result;
        if (newAddress != null)
        {
            newAddress.OwnerAccountId = ownerAccountId;
            // The address belongs to the contact the user ended with, new or loaded, or to 0 when
            // there is none.
            newAddress.OwnerContactId = result.Contact?.Id ?? 0;
            newAddress.OwnerCustomerId = customer.Id;
            await EntityStore.InsertAsync(newAddress);
        }

        result.Customer = customer;
        return result;
    }

    public static async Task<UserActionResult> DeleteAsync(long id, long fromAccountId, long fromSiteId)
    {
        var user = await EntityStore.GetAsync<TorroZoUser>(id);
        // The account must own the user or list it as a member, else nothing changes.
        if (user == null || (user.OwnerAccountId != fromAccountId && !user.MemberOfAccountIds.Contains(fromAccountId)))
            return new UserActionResult(UserActionResultDescriber.Failed);
        // Only one step applies, in this order. Take user 7, owned by account 1 and a member of 2:
        // a call from account 2 with site 0 drops membership 2 and leaves the status, while a call
        // from account 1 with site 0 marks the user Deleted.
        if (fromSiteId > 0) user.SiteIds.Remove(fromSiteId);
        else if (user.OwnerAccountId != fromAccountId) user.MemberOfAccountIds.Remove(fromAccountId);
        else user.Status = EntityStatus.Deleted;
        await EntityStore.UpdateAsync(user);
        return new UserActionResult(UserActionResultDescriber.Succeeded)
        {
            UserId = id, User = user, Contact = await EntityStore.GetAsync<Contact>(user.AssociatedContactId),
            Customer = await EntityStore.GetAsync<Customer>(user.AssociatedCustomerId)
        };
    }

    public static Task<TorroZoUser> GetUserAsync(long id) => EntityStore.GetAsync<TorroZoUser>(id);

    /// <summary>
    /// Only the first login with that provider and key counts; no match gives null.
    /// </summary>
    public static async Task<TorroZoUser> GetUserAsync(UserLogin login)
    {
        var match = (await EntityStore.ListAsync<UserLogin>(l => l.LoginProvider == login.LoginProvider
                                                                 && l.ProviderKey == login.ProviderKey)).FirstOrDefault();
        return match == null ? null : await GetUserAsync(match.UserId);
    }

    /// <summary>
    /// Callers pass upper-cased values; of several matches, the first is returned.
    /// </summary>
    public static async Task<TorroZoUser> GetUserByNameAsync(long accountId, string upperName, string upperEmail) =>
        (await EntityStore.ListAsync<TorroZoUser>(u => Matches(u, accountId, upperName, upperEmail))).FirstOrDefault();

    /// <summary>The user only when the password matches its stored hash.</summary>
    public static async Task<TorroZoUser> GetUserByNameAsync(long accountId, string upperName, string upperEmail, string password)
    {
        var user = await GetUserByNameAsync(accountId, upperName, upperEmail);
        // A found user that is not Active gives null even with a matching password.
        return user?.Status == EntityStatus.Active && Crypto.VerifyHashedPassword(user.PasswordHash, password) ? user : null;
    }

    /// <summary>An empty hash keeps the stored password; the security stamp is kept too.</summary>
    public static async Task<UserActionResult> UpdateUserAsync(TorroZoUser user, string hashedPassword)
    {
        // The stored user supplies the fields the caller may not change; without it the update
        // fails.
        var existing = await EntityStore.GetAsync<TorroZoUser>(user?.Id ?? 0);
        if (existing == null) return new UserActionResult(UserActionResultDescriber.Failed);
        user.PasswordHash = hashedPassword.IsNotNullOrEmpty() ? hashedPassword : existing.PasswordHash;
        user.SecurityStamp = existing.SecurityStamp;
        // Creation time is kept like the stamp; every other field comes from the given user.
        user.CreatedOnUtc = existing.CreatedOnUtc;
        user = await EntityStore.UpdateAsync(user);
        return new UserActionResult(UserActionResultDescriber.Succeeded)
        {
            UserId = user.Id, User = user, Contact = await EntityStore.GetAsync<Contact>(user.AssociatedContactId),
            Customer = await EntityStore.GetAsync<Customer>(user.AssociatedCustomerId)
        };
    }

    /// <summary>
    /// Unlike Matches, only users the account owns are listed. associatedAccountId narrows the list
    /// to those who are also members of that account, and non-positive ids skip their filter.
    /// </summary>
    public static async Task<TorroZoUserCollection> GetUsersAsync(int pageIndex, int pageSize, long ownerAccountId,
        long associatedAccountId, long associatedCustomerId, long associatedContactId, string searchKeyword) =>
        (await EntityStore.ListAsync<TorroZoUser>(u => u.OwnerAccountId == ownerAccountId && u.Status != EntityStatus.Deleted
            && (associatedAccountId <= 0 || u.MemberOfAccountIds.Contains(associatedAccountId))
            && (associatedCustomerId <= 0 || u.AssociatedCustomerId == associatedCustomerId)
            && (associatedContactId <= 0 || u.AssociatedContactId == associatedContactId)
            && $"{u.Username} {u.Email} {u.AssociatedContactFirstName} {u.AssociatedContactLastName}".MatchesKeywords(searchKeyword)))
        .Page<TorroZoUser, TorroZoUserCollection>(pageIndex, pageSize);

    /// <summary>
    /// Each setter reports whether ChangeAsync returned a user rather than null.
    /// </summary>
    public static async Task<bool> SetPasswordHashAsync(long userId, string passwordHash) =>
        await EntityStore.ChangeAsync<TorroZoUser>(userId, u => u.PasswordHash = passwordHash) != null;
    public static async Task<bool> SetSecurityStampAsync(long userId, string securityStamp) =>
        await EntityStore.ChangeAsync<TorroZoUser>(userId, u => u.SecurityStamp = securityStamp) != null;
    public static async Task<string> GetPasswordHashAsync(long userId) => (await GetUserAsync(userId))?.PasswordHash;
    public static async Task<string> GetSecurityStampAsync(long userId) => (await GetUserAsync(userId))?.SecurityStamp;

    /// <summary>The account's primary admin user, or else its first active user.</summary>
    public static async Task<TorroZoUser> GetPrimaryAdminUserAsync(long accountId)
    {
        var account = await EntityStore.GetAsync<TorroZoAccount>(accountId);
        // Falls back to the first Active user the account owns when the account is missing or its
        // admin id gives no user; members are not considered.
        return await GetUserAsync(account?.PrimaryAdminUserId ?? 0) ??
               (await EntityStore.ListAsync<TorroZoUser>(u => u.OwnerAccountId == accountId && u.Status == EntityStatus.Active)).FirstOrDefault();
    }
}
