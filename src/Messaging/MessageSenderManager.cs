/*
 * Checks ids before passing message sender requests to the data commands. When the ids don't fit
 * the operation, it returns a completed task holding null, false or an empty collection. Create
 * needs an account and no sender id yet, update needs both ids, listing needs an account, and
 * delete needs a positive id.
 */
using TorroZo.Common.Exceptions;
using TorroZo.Common.Messaging;
using TorroZo.Data.Messaging;

namespace TorroZo.Core.Messaging;

public static class MessageSenderManager
{
	public static Task<TorroZoMessageSender> CreateNewMessageSenderAsync(TorroZoMessageSender sender)
	{
		// A null sender makes sender?.AccountId null, and null > 0 is false, so null input returns
		// null without reaching the command.
		if (sender?.AccountId > 0 && sender.Id == 0)
		{
			return MessageSenderCommand.CreateNewMessageSenderAsync(sender);
		}
		return Task.FromResult((TorroZoMessageSender)null);
	}

	public static Task<TorroZoMessageSenderCollection> GetMessageSendersAsync(long accountId,
		long siteId = 0, long salesChannelId = 0,
		TorroZoMessageSenderType? senderType = null,
		TorroZoMessageType? messageType = null)
	{
		if (accountId > 0)
		{
			return MessageSenderCommand.GetMessageSendersAsync(accountId, siteId, salesChannelId, senderType,
				messageType);
		}

		return Task.FromResult(new TorroZoMessageSenderCollection());
	}

	public static Task<TorroZoMessageSender> UpdateMessageSenderAsync(TorroZoMessageSender sender)
	{
		if (sender != null && sender.Id > 0 && sender.AccountId > 0)
		{
			return MessageSenderCommand.UpdateMessageSenderAsync(sender);
		}

		return Task.FromResult((TorroZoMessageSender)null);
	}

	public static Task<bool> DeleteMessageSenderAsync(long senderId)
	{
		if (senderId <= 0)
		{
			return Task.FromResult(false);
		}

		return MessageSenderCommand.DeleteMessageSenderAsync(senderId);
	}

}
