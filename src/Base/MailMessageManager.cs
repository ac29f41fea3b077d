using Nest;
using TorroZo.Common.Messaging;
using TorroZo.Core.Searchers;

namespace TorroZo.Core.Messaging;

/// <summary>The platform's outgoing mail kept in the search index "oemails_out".</summary>
public static class MailMessageManager
{
    /// <summary>The couriers of the sender that a server has already accepted (the raw message is not needed to find them).</summary>
    public static async Task<List<TorroZoMailMessageCourier>> GetPreviousResentMessageByAddressAsync(string sender, byte[] message) =>
        (await PlatformIndex.IndexQueryAsync<TorroZoMailMessageCourier>("oemails_out",
            q => q.Term(c => c.OriginalSender, sender)))
        .Where(c => c.OriginalEmailResentMessageId != null && c.DispatchResults.Any(r => r.IsMailDispatchedSuccessful)).ToList();
}
