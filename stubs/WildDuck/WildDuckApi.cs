// Replacement of the maker's TorroZo.Restme.WildDuck client: instead of calling a WildDuck mail server
// it holds the users' mailboxes, messages and the DKIM keys itself, in memory, one store per endpoint.
using TorroZo.Restme.WildDuck.Models.Dkim.TransferObjects;

namespace TorroZo.Restme.WildDuck;

public class WildDuckApi
{
    private static readonly Dictionary<string, WildDuckApi> Instances = new();
    private static long _nextId;

    public static WildDuckApi Instance(string endpoint, string apiKey)
    {
        lock (Instances)
            return Instances.TryGetValue(endpoint ?? "", out var api) ? api : Instances[endpoint ?? ""] = new WildDuckApi();
    }

    internal static string NewId() => Interlocked.Increment(ref _nextId).ToString("x24");

    internal class StoredMessage
    {
        public long Id;
        public string Subject, Text, Html, From, FromName;
        public List<(string Address, string Name)> To = new(), Cc = new();
        public List<(string Id, string Filename, string ContentType, byte[] Content)> Attachments = new();
        public DateTime Date;
        public bool Seen, Draft;
    }

    internal class Mailbox
    {
        public string Id, Path, SpecialUse;
        public long NextUid = 1;
        public readonly List<StoredMessage> Messages = new();
    }

    internal readonly Dictionary<string, List<Mailbox>> Users = new();
    internal readonly List<DkimInfoResult> DkimKeys = new();

    /// <summary>The user's mailboxes; a user met for the first time gets the default ones.</summary>
    internal List<Mailbox> MailboxesOf(string user)
    {
        if (!Users.TryGetValue(user ?? "", out var boxes))
            Users[user ?? ""] = boxes = new[] { ("INBOX", null), ("Drafts", "\\Drafts"), ("Sent Mail", "\\Sent"), ("Junk", "\\Junk"), ("Trash", "\\Trash") }
                .Select(b => new Mailbox { Id = NewId(), Path = b.Item1, SpecialUse = b.Item2 }).ToList();
        return boxes;
    }

    internal Mailbox MailboxOf(string user, string mailboxId) => MailboxesOf(user).FirstOrDefault(m => m.Id == mailboxId);
}
