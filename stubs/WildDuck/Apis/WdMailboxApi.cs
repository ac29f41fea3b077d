// Replacement of the maker's TorroZo.Restme.WildDuck client: mailbox calls on the in-memory store.
using TorroZo.Restme.WildDuck.Models;
using TorroZo.Restme.WildDuck.Models.Mailbox;
using TorroZo.Restme.WildDuck.Models.Mailbox.TransferObjects;

namespace TorroZo.Restme.WildDuck.Apis;

public static class WdMailboxApi
{
    public static Task<WdBaseEntityCollectionResponse<WdMailboxInfo>> GetMailboxesAsync(WildDuckApi api, string user, GetMailboxesRequest request)
    {
        lock (api)
            return Task.FromResult(new WdBaseEntityCollectionResponse<WdMailboxInfo>
            {
                Success = true,
                Results = api.MailboxesOf(user).Select(m => new WdMailboxInfo
                {
                    Id = m.Id, Name = m.Path.Split('/')[^1], Path = m.Path,
                    Total = m.Messages.Count, Unseen = m.Messages.Count(x => !x.Seen)
                }).ToList()
            });
    }
}
