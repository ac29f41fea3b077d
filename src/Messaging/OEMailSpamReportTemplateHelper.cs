/*
 * Template helper for spam report mails. It forwards every constructor argument to the base helper
 * and adds TorroZoUser's full type name as an extra base argument. ValidateMandatoryParams is
 * overridden empty, so this helper requires no parameter.
 */
using TorroZo.Common.Messaging;
using TorroZo.Common.Workflows;

namespace TorroZo.Core.Messaging;

public class OEMailSpamReportTemplateHelper: TorroZoMessageTemplateHelper
{
	public OEMailSpamReportTemplateHelper(WorkflowExecutionTriggerType triggerType,
		long ownerAccountId = 0,
		long customEntityId = 0,
		long operatorUserId = 0,
		long operatorContactId = 0,
		long siteId = 0,
		long salesChannelId = 0,
		long systemEntityRecordId = 0,
		long customEntityRecordId = 0
		, TorroZo.Common.Users.TorroZoUser operatorUser = null
		, TorroZo.Common.Users.Contact operatorContact = null
		, TorroZo.Common.Sites.OSite site = null
		, TorroZo.Common.Accounts.TorroZoAccount ownerAccount = null) :
		base(triggerType,
			ownerAccountId,
			customEntityId,
			operatorUserId,
			operatorContactId,
			siteId,
			salesChannelId,
			systemEntityRecordId,
			customEntityRecordId,
			typeof(TorroZo.Common.Users.TorroZoUser).FullName,
			operatorUser,
			operatorContact,
			site,
			ownerAccount)
	{
	}

	public override void ValidateMandatoryParams()
	{
	}
}
