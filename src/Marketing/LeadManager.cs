/*
 * Checks input for lead creation, update, reads and single deletion before calling LeadCommand,
 * and returns null or false when it is invalid. Bulk deletion, listing, photo updates and customer
 * conversion are passed through without checks.
 */
using TorroZo.Common.Customers;
using TorroZo.Common.Marketing;
using TorroZo.Common.Users;
using TorroZo.Data.Marketing;
using System.Threading.Tasks;

namespace TorroZo.Core.Marketing;

public static class LeadManager
{
    public static async Task<Lead> CreateLeadAsync(Lead lead) =>
        lead?.OwnerAccountId > 0 && lead.Name.IsNotNullOrEmpty()
            ? await LeadCommand.CreateNewLeadAsync(lead)
            : await Task.FromResult<Lead>(null);

    public static async Task<Lead> UpdateLeadAsync(Lead lead) =>
        lead?.Id > 0 && lead.OwnerAccountId > 0 && lead.Name.IsNotNullOrEmpty()
            ? await LeadCommand.UpdateLeadAsync(lead)
            : await Task.FromResult<Lead>(null);


    public static async Task<Lead> GetLeadAsync(long leadId) =>
        leadId > 0
            ? await LeadCommand.GetLeadAsync(leadId)
            : await Task.FromResult<Lead>(null);


    public static async Task<bool> DeleteLeadAsync(long leadId)
        => leadId > 0
            ? await LeadCommand.DeleteLeadAsync(leadId)
            : await Task.FromResult(false);

    /// <summary>
    /// Returns the count reported by LeadCommand for the given owner and ids, with no check here.
    /// </summary>
    public static async Task<int> DeleteLeadsAsync(long ownerAccountId, long[] leadIds)
        => await LeadCommand.DeleteLeadsAsync(ownerAccountId, leadIds);

    public static async Task<LeadCollection> GetLeadsAsync(LeadQuery query)
        => await LeadCommand.GetLeadsAsync(query);

    public static async Task<bool> UpdateLeadPhotoAsync(long leadId, long photoFileItemId)
        => await LeadCommand.UpdateLeadPhotoAsync(leadId, photoFileItemId);

    /// <summary>
    /// The conversion arguments reach LeadCommand unchanged, including a null customer or contact.
    /// </summary>
    public static async Task<bool> ConvertCustomer(long leadId, long userId, Customer customer, Contact contact)
        => await LeadCommand.ConvertCustomer(leadId, userId, customer, contact);
}
