/*
 * Lists, creates, reads and updates contacts in EntityStore. GetContactsAsync passes one combined
 * predicate to EntityStore.ListAsync and hands the returned list to Page.
 */
using TorroZo.Common.Users;

namespace TorroZo.Data.Users;

public static class ContactCommand
{
    /// <summary>
    /// An id filter is skipped when it is zero or negative, the email filter when null or empty,
    /// and the status filter when null or empty. The email compare ignores case. Keywords are
    /// tested against first name, last name and email joined by spaces, so a contact Ann Lee is
    /// tested as "Ann Lee " followed by its email.
    /// </summary>
    public static async Task<ContactCollection> GetContactsAsync(int pageIndex, int pageSize, long ownerAccountId, long associatedAccountId,
        long assignedToUserId, long assignedToUserContactId, long associatedCustomerId, long associatedLeadId, long associatedOpportunityId,
        string primaryEmail, string searchKeywords, string sort, EntityStatus[] statuses) =>
        (await EntityStore.ListAsync<Contact>(c => (ownerAccountId <= 0 || c.OwnerAccountId == ownerAccountId) &&
            (associatedAccountId <= 0 || c.AssociatedAccountId == associatedAccountId) && (assignedToUserId <= 0 || c.AssignedToUserId == assignedToUserId) &&
            (assignedToUserContactId <= 0 || c.AssignedToUserContactId == assignedToUserContactId) &&
            (associatedCustomerId <= 0 || c.AssociatedCustomerId == associatedCustomerId) && (associatedLeadId <= 0 || c.AssociatedLeadId == associatedLeadId) &&
            (associatedOpportunityId <= 0 || c.AssociatedOpportunityId == associatedOpportunityId) &&
            (primaryEmail.IsNullOrEmpty() || string.Equals(c.PrimaryEmail, primaryEmail, StringComparison.OrdinalIgnoreCase)) &&
            $"{c.FirstName} {c.LastName} {c.PrimaryEmail}".MatchesKeywords(searchKeywords) &&
            (statuses == null || statuses.Length == 0 || statuses.Contains(c.Status))))
        .Page<Contact, ContactCollection>(pageIndex, pageSize);

    public static Task<Contact> CreateContactAsync(Contact contact) => EntityStore.InsertAsync(contact);
    public static Task<Contact> GetContactAsync(long id) => EntityStore.GetAsync<Contact>(id);

    public static Task<Contact> UpdateContactAsync(Contact contact, bool updateTimeStamp)
    {
        // With updateTimeStamp false, the UpdatedOnUtc the caller set is stored as it is.
        if (updateTimeStamp) contact.UpdatedOnUtc = DateTime.UtcNow;
        return EntityStore.UpdateAsync(contact);
    }
}
