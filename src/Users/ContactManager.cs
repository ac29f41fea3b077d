/*
 * Provides static contact operations over ContactCommand, with no state of its own. The paged
 * query forwards every filter unchanged. Create, get and update first check the identifiers they
 * depend on, and return a completed null task instead of calling the command layer when a check
 * fails.
 */
using TorroZo.Common.Users;
using TorroZo.Data.Users;

namespace TorroZo.Core.Users;

public class ContactManager
{
	/// <summary>
	/// Zero ids and null strings or statuses are the defaults and are forwarded as given, so
	/// ContactCommand decides which ones filter the page.
	/// </summary>
	public static Task<ContactCollection?> GetContactsAsync(int pageIndex,
		int pageSize,
		long ownerAccountId = 0,
		long associatedAccountId = 0,
		long assignedToUserId = 0,
		long assignedToUserContactId = 0,
		long associatedCustomerId = 0,
		long associatedLeadId = 0,
		long associatedOpportunityId = 0,
		string primaryEmail = null,
		string? searchKeywords = null,
		string sort = null,
		EntityStatus[] statuses = null)
		=> ContactCommand.GetContactsAsync(pageIndex,pageSize,ownerAccountId,
			associatedAccountId,assignedToUserId,assignedToUserContactId,
			associatedCustomerId, associatedLeadId,associatedOpportunityId,primaryEmail,searchKeywords,
			sort, statuses);

	public static Task<Contact?> CreateContactAsync(Contact contact)
	{
		// For a null contact, the null-conditional comparison is false, as it is for
		// OwnerAccountId 0, so both return null.
		if (contact?.OwnerAccountId > 0)
		{
			return ContactCommand.CreateContactAsync(contact);	
		}
		return Task.FromResult<Contact>(null);
	}

	public static Task<Contact?> GetContactAsync(long contactId)
	{
		if (contactId > 0)
		{
			return ContactCommand.GetContactAsync(contactId);	
		}
		return Task.FromResult<Contact>(null);
	}

	public static Task<Contact?> UpdateContactAsync(Contact contact,bool updateTimeStamp = true)
	{
		// Update needs both a positive Id and a positive OwnerAccountId. updateTimeStamp is
		// forwarded unchanged.
		if (contact != null && contact.Id > 0 && contact?.OwnerAccountId > 0)
		{
			return ContactCommand.UpdateContactAsync(contact,updateTimeStamp);	
		}
		
		return Task.FromResult<Contact>(null);
	}
}
