/*
 * Wraps the message template data commands and checks ids before reads, updates and deletes,
 * returning a completed null or false task when a check fails. Create, the query-based list and
 * the id-only GetTemplateAsync pass their input straight through without checks. Updates and
 * scoped lookups need a positive account plus either a positive workflow task id or a non-empty
 * system action id.
 */
using TorroZo.Common.Exceptions;
using TorroZo.Common.Messaging;
using TorroZo.Common.Sales;
using TorroZo.Data.Messaging;

namespace TorroZo.Core.Messaging;

public static class MessageTemplateManager
{
	public static Task<TorroZoMessageTemplate> CreateNewTemplateAsync(TorroZoMessageTemplate template)
	{
		return MessageTemplateCommand.CreateNewTemplateAsync(template);
	}

	public static Task<TorroZoMessageTemplate> UpdateTemplateAsync(
		TorroZoMessageTemplate template)
	{
		// A null template fails the lifted comparison and gets null back. An account of 5 with
		// task id 0 and an empty action id also gets null.
		if (template?.AccountId > 0 &&
		    (template.AssociatedWorkflowTaskId > 0 ||
		     template.SystemDefinedActionId.IsNotNullOrEmpty()))
		{
			return MessageTemplateCommand.UpdateTemplateAsync(template);
		}
		return Task.FromResult((TorroZoMessageTemplate)null);
	}

	public static Task<bool> DeleteTemplateAsync(long templateId)
	{
		if (templateId <= 0)
		{
			return Task.FromResult(false);
		}

		return MessageTemplateCommand.DeleteTemplateAsync(templateId);
	}

	public static Task<TorroZoMessageTemplate> GetTemplateAsync(long accountId,
		long siteId = 0, long salesChannelId = 0,
		string systemDefinedActionId = null,
		long associatedWorkflowTaskId = 0)
	{
		if (accountId > 0 && (associatedWorkflowTaskId > 0 || systemDefinedActionId.IsNotNullOrEmpty()))
		{
			return MessageTemplateCommand.GetTemplateAsync(accountId,
				siteId, salesChannelId,
				systemDefinedActionId,
				associatedWorkflowTaskId);
		}

		return Task.FromResult((TorroZoMessageTemplate)null);
	}

	/// <summary>
	/// Overloaded by GetTemplateAsync(long) below, which takes the same id but skips the
	/// positive-id check.
	/// </summary>
	public static Task<TorroZoMessageTemplate> GetTemplateByIdAsync(long templateId)
	{
		if (templateId <= 0)
		{
			return Task.FromResult((TorroZoMessageTemplate)null);
		}

		return MessageTemplateCommand.GetTemplateByIdAsync(templateId);
	}


	public static Task<TorroZoMessageTemplateCollection>
		GetTemplatesAsync(TorroZoMessageTemplateQuery filter)
	{
		return MessageTemplateCommand.GetTemplatesAsync(filter);
	}

	public static Task<TorroZoMessageTemplate> GetTemplateAsync(long templateId)
	{
		return MessageTemplateCommand.GetTemplateAsync(templateId);
	}
}
