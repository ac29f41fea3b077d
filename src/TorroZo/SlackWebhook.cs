/*
 * Posts text messages to a chat webhook. The account overload looks up a missing account name,
 * builds a per-account channel name and hands off to the general overload. The general overload
 * builds a dynamic payload with a username, an optional channel and icon, and the text, then posts
 * it through a Rest client in Basic mode.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using TorroZo.Common.Accounts;
using TorroZo.Core.Accounts;

namespace TorroZo;

public class SlackWebhook : BaseEntity
{
    public const string TemporaryWebhookUrlForTorroZoStaff
        = "https://chat.example/hooks/YOUR_WEBHOOK_TOKEN";

    public string WebhookUrl { get; set; }
    public string ChannelName { get; set; }
    public string Username { get; set; }
    public string IconEmoji { get; set; }

    public SlackWebhook(string webhookUrl,
        string username = "torrozo",
        string channelName = null, string iconEmoji = null)
    {
        Username = username;
        WebhookUrl = webhookUrl;
        ChannelName = channelName;
        IconEmoji = iconEmoji;
    }

    /// <summary>
    /// Builds a new instance on every read, using the core's staff URL when there is one and the
    /// constant otherwise.
    /// </summary>
    public static SlackWebhook TorroZoWebhook => new(OeCore.Instance?.StaffChatWebhookUrl ?? TemporaryWebhookUrlForTorroZoStaff);

    public async Task SendAsync(string message, long accountId, string accountName = null)
    {
        // An accountId of zero or below sends nothing and raises no error.
        if (accountId > 0)
        {
            if (accountName.IsNullOrEmpty())
            {
                var account = await AccountManager.GetAccountAsync(accountId);
                accountName = account?.Name;
            }

            // For example, account 42 named "Acme Co" gets a channel that starts "#42_", with the
            // space turned into a hyphen before special characters are stripped. Quotes are then
            // dropped and the name is lowercased. If the lookup finds no account, the name is null
            // and the channel is just "#42_".
            await SendAsync(message, channel: $"#{accountId}_{accountName?.Replace(' ', '-')
                .RemoveSpecialCharactersAndWhiteSpace()
                .Replace("'", string.Empty)
                .Replace("\"", string.Empty)
                .ToLower()}");
        }
    }


    public async Task SendAsync(string message, string username = null, string channel = null, string icon_emoji =null)
    {
        // A null or empty message sends nothing.
        if (message.IsNotNullOrEmpty())
        {
            dynamic payload = new System.Dynamic.ExpandoObject();
            payload.username = username.IsNullOrEmpty() ? this.Username : username;
            // Channel and icon keys are added only when given, so the payload leaves them out
            // otherwise.
            if (channel.IsNotNullOrEmpty())
            {
                payload.channel = channel;
            }

            if (icon_emoji.IsNotNullOrEmpty())
            {
                payload.icon_emoji = icon_emoji;
            }

            payload.text = message;


            using var restme = new Rest(this.WebhookUrl, new()
            {
                OperationMode = RestMode.Basic
            });
            await restme.PostAsync<string>("", payload);
        }
    }
}
