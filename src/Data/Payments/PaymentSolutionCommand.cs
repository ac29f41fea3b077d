using TorroZo.Common.Payments;

namespace TorroZo.Data.Payments;

public static class PaymentSolutionCommand
{
    /// <summary>Creates the solution when it has no id yet, else updates it.</summary>
    public static Task<PaymentSolution> UpdateOrCreatePaymentSolutionAsync(PaymentSolution solution) =>
        solution.Id > 0 ? EntityStore.UpdateAsync(solution) : EntityStore.InsertAsync(solution);

    public static Task<PaymentSolution> GetPaymentSolutionAsync(long solutionId) => EntityStore.GetAsync<PaymentSolution>(solutionId);

    /// <summary>The account's solutions; siteId 0 and a null status mean any.</summary>
    public static async Task<PaymentSolutionCollection> GetPaymentSolutionsAsync(long accountId, long siteId, EntityStatus? status) =>
        (await EntityStore.ListAsync<PaymentSolution>(s => s.AccountId == accountId
            && (siteId <= 0 || s.SiteId == siteId) && (status == null || s.Status == status)))
        .ToCollection<PaymentSolution, PaymentSolutionCollection>();
}
