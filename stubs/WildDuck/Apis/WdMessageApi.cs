// Replacement of the maker's TorroZo.Restme.WildDuck client: message calls on the in-memory store.
using System.Text;
using System.Text.RegularExpressions;
using TorroZo.Restme.WildDuck.Models;
using TorroZo.Restme.WildDuck.Models.Message;
using TorroZo.Restme.WildDuck.Models.Message.TransferObjects;
using Stored = TorroZo.Restme.WildDuck.WildDuckApi.StoredMessage;

namespace TorroZo.Restme.WildDuck.Apis;

public static class WdMessageApi
{
    private static T Fail<T>(string error) where T : WdResult, new() => new() { Success = false, Error = error };
    private static List<WdMessageAddress> Addresses(List<(string Address, string Name)> list) => list.Select(a => new WdMessageAddress { Address = a.Address, Name = a.Name }).ToList();

    private static WdMessageBaseInfo Info(Stored m, string mailbox) => new()
    {
        Id = m.Id, Mailbox = mailbox, Subject = m.Subject, From = new WdMessageAddress { Address = m.From, Name = m.FromName },
        To = Addresses(m.To), Cc = Addresses(m.Cc), Attachments = m.Attachments.Count > 0, Date = m.Date, Seen = m.Seen,
        Intro = (m.Text ?? Regex.Replace(m.Html ?? "", "<.*?>", "")) is var t && t.Length > 128 ? t[..128] + "…" : t
    };

    public static Task<WdResult> DeleteAllMessagesAsync(WildDuckApi api, string user, string mailboxId)
    {
        lock (api)
        {
            var box = api.MailboxOf(user, mailboxId);
            box?.Messages.Clear();
            return Task.FromResult(box == null ? Fail<WdResult>("Mailbox not found") : new WdResult { Success = true });
        }
    }

    /// <summary>One page (1-based) of the mailbox's messages, newest first unless Order is "asc".</summary>
    public static Task<WdBaseEntityCollectionResponse<WdMessageBaseInfo>> GetMessagesAsync(WildDuckApi api, string user, string mailboxId, GetMessagesRequest request)
    {
        lock (api)
        {
            var box = api.MailboxOf(user, mailboxId);
            if (box == null) return Task.FromResult(Fail<WdBaseEntityCollectionResponse<WdMessageBaseInfo>>("Mailbox not found"));
            var all = box.Messages.Where(m => request.Unseen != true || !m.Seen);
            all = request.Order == "asc" ? all.OrderBy(m => m.Id) : all.OrderByDescending(m => m.Id);
            var list = all.ToList();
            // Next, Previous, MetaData and ThreadCounters of the request are ignored, and paging
            // uses only Page and Limit; WildDuck itself also pages by the next and previous
            // cursors it returns.
            int limit = request.Limit > 0 ? request.Limit.Value : 20, page = Math.Max(request.Page, 1);
            return Task.FromResult(new WdBaseEntityCollectionResponse<WdMessageBaseInfo>
            {
                Success = true, Total = list.Count, Page = page,
                Results = list.Skip((page - 1) * limit).Take(limit).Select(m => Info(m, box.Id)).ToList()
            });
        }
    }

    public static Task<WdMessageDetail> GetMessageAsync(WildDuckApi api, string user, string mailboxId, long id, bool markAsSeen)
    {
        lock (api)
        {
            var m = api.MailboxOf(user, mailboxId)?.Messages.FirstOrDefault(x => x.Id == id);
            if (m == null) return Task.FromResult<WdMessageDetail>(null);
            if (markAsSeen) m.Seen = true;
            var info = Info(m, mailboxId);
            return Task.FromResult(new WdMessageDetail
            {
                Id = m.Id, Mailbox = mailboxId, Subject = m.Subject, From = info.From, To = info.To, Cc = info.Cc, Date = m.Date,
                Seen = m.Seen, Intro = info.Intro, Text = m.Text, Html = m.Html == null ? null : [m.Html],
                Attachments = m.Attachments.Select(a => new WdAttachmentInfo { Id = a.Id, Filename = a.Filename, ContentType = a.ContentType, Size = a.Content.Length }).ToList()
            });
        }
    }

    public static Task<WdResult> DeleteMessageAsync(WildDuckApi api, string user, string mailboxId, string id)
    {
        lock (api)
        {
            var removed = api.MailboxOf(user, mailboxId)?.Messages.RemoveAll(m => m.Id.ToString() == id) > 0;
            return Task.FromResult(removed ? new WdResult { Success = true } : Fail<WdResult>("Message not found"));
        }
    }

    public static async Task<DeleteMessagesResult> DeleteMessagesAsync(WildDuckApi api, string user, DeleteMessageRequest[] requests)
    {
        var failed = new List<string>();
        foreach (var r in requests)
            if (!(await DeleteMessageAsync(api, user, r.Mailbox, r.Id.ToString())).Success) failed.Add($"{r.Mailbox}/{r.Id}");
        return failed.Count == 0 ? new DeleteMessagesResult { Success = true } : Fail<DeleteMessagesResult>("Message not found: " + string.Join(", ", failed));
    }

    public static Task<UploadMessageResult> UploadMessageAsync(WildDuckApi api, string user, string mailboxId, UploadMessageRequest request)
    {
        lock (api)
        {
            var box = api.MailboxOf(user, mailboxId);
            if (box == null) return Task.FromResult(Fail<UploadMessageResult>("Mailbox not found"));
            var n = 0;
            var m = new Stored
            {
                Id = box.NextUid++, Subject = request.Subject, Text = request.Text, Html = request.Html, From = request.From.Address,
                FromName = request.From.Name, To = request.To.Select(a => (a.Address, a.Name)).ToList(), Cc = request.Cc.Select(a => (a.Address, a.Name)).ToList(),
                Attachments = request.Attachments.Select(a => ($"ATT{++n:00000}", a.Filename, a.ContentType, Convert.FromBase64String(a.Content ?? ""))).ToList(),
                Date = DateTime.UtcNow, Seen = !request.Unseen, Draft = request.Draft
            };
            box.Messages.Add(m);
            // Size counts only the UTF-8 bytes of the text and HTML plus the decoded attachment
            // bytes, whereas WildDuck reports the size of the whole stored message with its
            // headers and encoding.
            return Task.FromResult(new UploadMessageResult
            {
                Success = true,
                Message = new WdMessageRef { Id = m.Id, Mailbox = box.Id, Size = Encoding.UTF8.GetByteCount((m.Text ?? "") + m.Html) + m.Attachments.Sum(a => a.Content.Length) }
            });
        }
    }

    /// <summary>Sets the seen flag of, or moves, the listed messages ("1,2" or "1:*"); Id lists the moved ones' new ids.</summary>
    public static Task<UpdateMessageResult> UpdateMessageAsync(WildDuckApi api, string user, string mailboxId, UpdateMessageRequest request)
    {
        lock (api)
        {
            var box = api.MailboxOf(user, mailboxId);
            var target = request.MoveTo == null ? null : api.MailboxOf(user, request.MoveTo);
            if (box == null || (request.MoveTo != null && target == null)) return Task.FromResult(Fail<UpdateMessageResult>("Mailbox not found"));
            var ids = request.Message.Split(',').Select(s => s.Trim()).ToList();
            var selected = box.Messages.Where(m => ids.Contains("1:*") || ids.Contains(m.Id.ToString())).ToList();
            var newIds = new List<long>();
            foreach (var m in selected)
            {
                if (request.Seen.HasValue) m.Seen = request.Seen.Value;
                if (target == null || target == box) continue;
                box.Messages.Remove(m);
                m.Id = target.NextUid++;
                target.Messages.Add(m);
                newIds.Add(m.Id);
            }

            return Task.FromResult(new UpdateMessageResult { Success = true, Id = string.Join(",", newIds), Updated = selected.Count });
        }
    }

    /// <summary>Sends a stored draft: it leaves its mailbox for the user's Sent Mail, marked seen and no longer a draft.</summary>
    public static Task<SubmitStoredMessageResult> SubmitStoredMessageAsync(WildDuckApi api, string user, string mailboxId, long id, SubmitStoredMessageRequest request)
    {
        lock (api)
        {
            var box = api.MailboxOf(user, mailboxId);
            var m = box?.Messages.FirstOrDefault(x => x.Id == id);
            if (m == null) return Task.FromResult(Fail<SubmitStoredMessageResult>("Message not found"));
            if (!m.Draft) return Task.FromResult(Fail<SubmitStoredMessageResult>("Message is not a draft"));
            // No mail is delivered here: the draft is only moved into the Sent Mail box, while
            // WildDuck's submit call queues the draft for delivery to its recipients.
            var sent = api.MailboxesOf(user).First(b => b.SpecialUse == "\\Sent");
            box.Messages.Remove(m);
            m.Id = sent.NextUid++;
            m.Draft = false;
            m.Seen = true;
            m.Date = DateTime.UtcNow;
            sent.Messages.Add(m);
            return Task.FromResult(new SubmitStoredMessageResult
                { Success = true, Message = new WdMessageRef { Id = m.Id, Mailbox = sent.Id } });
        }
    }

    public static Task<Stream> DownloadAttachmentAsync(WildDuckApi api, string user, string mailboxId, long id, string attachmentId)
    {
        lock (api)
        {
            var a = api.MailboxOf(user, mailboxId)?.Messages.FirstOrDefault(x => x.Id == id)?.Attachments.FirstOrDefault(x => x.Id == attachmentId);
            return Task.FromResult<Stream>(a?.Content == null ? null : new MemoryStream(a.Value.Content));
        }
    }
}
