// Replacement of the maker's TorroZo.Restme.WildDuck client: mailbox models.
namespace TorroZo.Restme.WildDuck.Models.Mailbox
{
    public class WdMailboxInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int Total { get; set; }
        public int Unseen { get; set; }
    }
}

namespace TorroZo.Restme.WildDuck.Models.Mailbox.TransferObjects
{
    public class GetMailboxesRequest;
}
