/*
 * Carries a promotion into message templates. The constructor hands the trigger, context ids and
 * the Promotion type name to the base helper. InjectParams then resolves the promotion and
 * publishes it as the template variable named Promotion. ValidateMandatoryParams checks the
 * result. While no promotion is set, TargetPromotionId falls back to the constructor's record id,
 * so the promotion can be passed in or loaded by that id. InjectParams must run first; otherwise
 * TargetPromotion is null and validation always throws.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Customers;
using TorroZo.Common.Promotions;
using TorroZo.Common.Sales;
using TorroZo.Common.Sites;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;

namespace TorroZo.Core.Promotions.MessageTemplates;

/// <summary>
/// Template Parameters Data Object that is used by Templates that is associated with Promotion Management.
/// To ease customization
/// </summary>
public class PromotionMessageHelper : TorroZoMessageTemplateHelper
{
    public Promotion TargetPromotion { get; set; }

    /// <summary>
    /// Once TargetPromotion is set this is its own Id; while it is null it is the record id.
    /// </summary>
    public long TargetPromotionId =>
        TargetPromotion?.Id ?? SystemEntityRecordId;


    public PromotionMessageHelper(WorkflowExecutionTriggerType triggerType,
        long ownerAccountId = 0, long customEntityId = 0, long operatorUserId = 0,
        long operatorContactId = 0, long siteId = 0, long salesChannelId = 0,
        long systemEntityRecordId = 0, long customEntityRecordId = 0,
        TorroZoUser operatorUser = null, Contact operatorContact = null,
        OSite site = null, TorroZoAccount ownerAccount = null,
        TorroZo.Common.Entities.EntityFieldValueCollection siteSettings = null, SalesChannel salesChannel = null) : base(
        triggerType, ownerAccountId, customEntityId,
        operatorUserId, operatorContactId, siteId, salesChannelId, systemEntityRecordId, customEntityRecordId,
        typeof(Promotion).FullName, operatorUser, operatorContact, site, ownerAccount, siteSettings, salesChannel)
    {
    }

    // More parameters that required to be injected with the promotion

    private readonly TorroZoMessageVariable _varNewPromotion = new()
    {
        Name = "Target Promotion Transaction", Description = "The Target Promotion Transaction Object",
        VariableName = "Promotion",
        DataFullClassName = typeof(Promotion).FullName
    };

    public PromotionMessageHelper InjectParams(Promotion promotion = null)
    {
        // The load blocks on the async call. With no argument and a record id of 0,
        // GetPromotionAsync returns null without a data call, so TargetPromotion stays null.
        TargetPromotion = promotion ?? PromotionManager.GetPromotionAsync(TargetPromotionId).WaitAndGetResult();


        _varNewPromotion.Data = TargetPromotion; 
        // Only a passed-in promotion overwrites SystemEntityRecordId, which is the value the id
        // check in ValidateMandatoryParams compares against.
        if(promotion != null) SystemEntityRecordId = promotion.Id;

        AddMessageVariables(new List<TorroZoMessageVariable>
        {
            _varNewPromotion
        });

        return this;
    }

    public override void ValidateMandatoryParams()
    {
        // With a null TargetPromotion the lifted comparison is true for any record id. For
        // example, record id 42 whose lookup returned null ends here with the security exception.
        if (TargetPromotion?.Id != SystemEntityRecordId)
        {
            throw new TorroZoSecurityException("System Entity Record Id does not match with target entity object");
        }

        // This is reached only when the ids match, so the second exception fires just for a
        // promotion whose Id is 0 or less and equals the record id.
        if ((TargetPromotion?.Id > 0)) return;
        throw new TorroZoException(
            "Promotion Message require injecting additional params using InjectParams() method.", false);
    }
}
