/*
 * Prepares the template variables for messages about a user account, such as registration with
 * email activation and password reset, as a message template helper tied to the TorroZoUser entity
 * type. The caller constructs it with the trigger and context ids, then calls InjectParams.
 * InjectParams loads the target user, owner account, contact and customer, sets each variable's
 * Data, builds activation or reset links for the matching triggers and registers the variables
 * with the base. ValidateMandatoryParams then checks that the loaded user matches the system
 * entity record id. PopulateMessageVariables makes the registration-type enum renderable in
 * DotLiquid before handing off to the base.
 */
using System.Collections.Generic;
using System.Web;
using DotLiquid;
using TorroZo.Common.Entities;
using TorroZo.Common.Users;
using TorroZo.Common.Security;
using TorroZo.Common.Customers;
using TorroZo.Common.Workflows;
using TorroZo.Common.Sites;
using TorroZo.Common.Accounts;

namespace TorroZo.Core.Users.MessageTemplates;

public class UserMessageHelper : TorroZoMessageTemplateHelper
{                                                                     
    #region META_VARS

    public const string VarUserStatusUpdated = "user_status_updated";

    #endregion
    
    
    /// <summary>
    /// These start out null and are filled by InjectParams. The id properties below read them
    /// through fallback chains.
    /// </summary>
    private TorroZoUser         TargetUser         { get; set; }
    private Contact            TargetUserContact  { get; set; }
    private Customer           TargetUserCustomer { get; set; }
    /// <summary>
    /// While no user is loaded, this falls back to SystemEntityRecordId, which is the id
    /// InjectParams uses to look up the user when none is passed in.
    /// </summary>
    private long               TargetUserId         => TargetUser?.Id            ?? SystemEntityRecordId;
    /// <summary>
    /// Example: with no contact loaded and a user whose AssociatedContactId is 8, the result is 8.
    /// With neither available, it is 0.
    /// </summary>
    private long               TargetUserContactId  => TargetUserContact?.Id     ?? TargetUser?.AssociatedContactId  ?? 0;
    /// <summary>
    /// The contact's associated customer takes precedence over the user's. For example, contact 5
    /// and user 7 give 5. This is why InjectParams has to load the contact before the customer.
    /// </summary>
    private long               TargetUserCustomerId => TargetUserCustomer?.Id    ?? TargetUserContact?.AssociatedCustomerId  ?? TargetUser?.AssociatedCustomerId ?? 0;

    /// <summary>
    /// Each variable pairs a template key (VariableName, here user) with a display name and the
    /// full type name of its Data. Instance field initializers run once per helper, so each helper
    /// owns its own variable objects, and InjectParams sets their Data.
    /// </summary>
    private readonly TorroZoMessageVariable _varTargetUser        = new() { 
                                                                              Name               = "Target User"                                      
                                                                            , Description      = "Newly Registered User Object"                     
                                                                            , VariableName     = "user"                                             
                                                                            , DataFullClassName = typeof(TorroZoUser).FullName
                                                                          };
    private readonly TorroZoMessageVariable _varTargetUserContact = new() { 
                                                                              Name                = "Target User Contact"                  
                                                                            , Description       = "Target User's Associated Contact Object" 
                                                                            , VariableName      = "user_contact"                             
                                                                            , DataFullClassName = typeof(Contact).FullName
                                                                          };
    private readonly TorroZoMessageVariable _varTargetUserCustomer = new() { 
                                                                              Name                = "Target User Customer"                  
                                                                            , Description       = "Target User's associated Customer object" 
                                                                            , VariableName      = "user_customer"                             
                                                                            , DataFullClassName = typeof(Customer).FullName
                                                                          };
    /// <summary>
    /// Data is set only when the activation branch in InjectParams runs. In other cases the
    /// variable is still registered, but no value is set for it there.
    /// </summary>
    private readonly TorroZoMessageVariable _varActivationLink    = new() { 
                                                                              Name                = "Email Activation Link"                                      
                                                                            , Description       = "Activation link for verifying email address" 
                                                                            , VariableName      = "activation_link"                             
                                                                            , DataFullClassName = typeof(string).FullName
                                                                          };
    /// <summary>
    /// Data is set only for the two password triggers, and only when a non-empty reset token is
    /// passed.
    /// </summary>
    private readonly TorroZoMessageVariable _varPasswordResetLink    = new() {
                                                                                 Name                = "Password Reset Link"                                      
                                                                               , Description       = "Password Reset link for password reset" 
                                                                               , VariableName      = "password_reset_link"                             
                                                                               , DataFullClassName = typeof(string).FullName
                                                                             };
    /// <summary>
    /// Data is set only for the password change and reset triggers and only when passwordChanged is true. For
    /// every other case it keeps whatever value it already had.
    /// </summary>
    private readonly TorroZoMessageVariable _varPasswordChanged    = new() {
                                                                                 Name                = "Password Changed"                                      
                                                                               , Description       = "A event result indicating whether user's password is changed" 
                                                                               , VariableName      = "password_changed"                             
                                                                               , DataFullClassName = typeof(string).FullName
                                                                             };
    /// <summary>
    /// Data holds the enum value itself. PopulateMessageVariables registers how that value renders
    /// in templates.
    /// </summary>
    private readonly TorroZoMessageVariable _varRegistrationType    = new() { 
                                                                               Name                = "User Registration Verification Type"                                      
                                                                             , Description       = "The type of verification when user registers." 
                                                                             , VariableName      = "user_verification_type"                             
                                                                             , DataFullClassName = typeof(SiteUserRegistrationType).FullName
                                                                            };
    
    /// <summary>
    /// Only forwards its arguments to the base, fixing the entity type name to TorroZoUser. No
    /// target objects are loaded until InjectParams runs.
    /// </summary>
    public UserMessageHelper(WorkflowExecutionTriggerType triggerType
                            , long ownerAccountId = 0
                            , long customEntityId = 0
                            , long operatorUserId = 0
                            , long operatorContactId = 0
                            , long siteId = 0
                            , long salesChannelId = 0
                            , long systemEntityRecordId = 0
                            , long customEntityRecordId = 0
                            , TorroZoUser operatorUser = default
                            , Contact operatorContact = default
                            , OSite site = default
                            , TorroZoAccount ownerAccount = default
        ) : base(triggerType
                , ownerAccountId
                , customEntityId
                , operatorUserId
                , operatorContactId
                , siteId
                , salesChannelId
                , systemEntityRecordId
                , customEntityRecordId
                , typeof(TorroZoUser).FullName
                , operatorUser
                , operatorContact
                , site
                , ownerAccount
                )
    {
        
    }

    /// <summary>
    /// Returns this so the call can be chained onto the constructor. Any target argument left null
    /// is looked up instead, using the id fallbacks above.
    /// </summary>
    public UserMessageHelper InjectParams(TorroZoUser targetUser          = default
                                         , Contact   targetUserContact   = default
                                         , Customer  targetUserCustomer  = default
                                         , string    passwordResetToken  = default
                                         , bool?     passwordChanged     = default
                                         
        )
    {
        // This must come first, because the owner account, contact and customer lookups below all
        // read TargetUser. InjectParams is synchronous, so each lookup's result is taken through
        // WaitAndGetResult before the next line uses it.
        TargetUser         = targetUser         ??  TorroZoUserManager.GetUserAsync(TargetUserId).WaitAndGetResult();
        // OwnerAccount is reassigned on every call. Its id is OwnerAccountId when positive,
        // otherwise the user's OwnerAccountId, otherwise 0.
        OwnerAccount       = Accounts.AccountManager.GetAccountAsync(OwnerAccountId > 0 ? OwnerAccountId : TargetUser?.OwnerAccountId ?? 0).WaitAndGetResult();
        TargetUserContact  = targetUserContact  ??  ContactManager.GetContactAsync(TargetUserContactId).WaitAndGetResult();
        // This runs after the contact is set, so the contact's AssociatedCustomerId can supply the
        // customer id.
        TargetUserCustomer = targetUserCustomer ??  Customers.CustomerManager.GetCustomerAsync(TargetUserCustomerId).WaitAndGetResult();
        _varTargetUser.Data        = TargetUser; 
        _varTargetUserContact.Data = TargetUserContact;
        _varTargetUserCustomer.Data= TargetUserCustomer;
        // Without site settings, the value is the enum's default. The activation test below then
        // compares that default with EmailActivation.
        var registrationType = SiteSettings?.UserRegistrationType() ?? default(SiteUserRegistrationType);
        _varRegistrationType.Data = registrationType;
        if (TriggerType == WorkflowExecutionTriggerType.SiteUserRegisteredPreValidation
         && registrationType == SiteUserRegistrationType.EmailActivation)
        {
            // With no loaded user, the token is requested for user id 0 and a null email.
            var token = UserTokenManager.GenerateUserTokenAsync(TargetUser?.Id ?? 0
                                        , "oe:user:validation"
                                        , TorroZoTokens.User.Purpose.EmailActivation(TargetUser?.Email)
                                        , default)
                                        .WaitAndGetResult();
            // The scheme is http only when the site has an Id above 0 and no positive
            // SalesChannelId. For example, site 5 with channel 0 gives http, while channel 3 or no
            // site gives https. The host is the site's default domain, or the portal URL when that
            // is empty or there is no site. The token is URL-encoded into the query.
            _varActivationLink.Data = $"{(!(Site?.SalesChannelId > 0) && Site?.Id > 0 ? "http":"https")}://{(Site?.DefaultDomainName.IsNotNullOrEmpty() == true ? Site?.DefaultDomainName : OeCore.Instance.TorroZoPortalUrl)}/account/verify-email/{TargetUser?.Id}?token={HttpUtility.UrlEncode(token?.Value)}";
        }

        // The reset link and the changed flag are set independently, so one call can set either,
        // both or neither.
        if (TriggerType is WorkflowExecutionTriggerType.SitePasswordChanged or WorkflowExecutionTriggerType.User_PasswordResetRequested)
        {
            
            if (passwordResetToken.IsNotNullOrEmpty())
            {
                // Uses the same scheme and host rule as the activation link, with the caller's
                // token URL-encoded into the reset path's query.
                _varPasswordResetLink.Data = $"{(!(Site?.SalesChannelId > 0) && Site?.Id > 0 ? "http":"https")}://{(Site?.DefaultDomainName.IsNotNullOrEmpty() == true ? Site?.DefaultDomainName : OeCore.Instance.TorroZoPortalUrl)}/account/forgot-password/reset/{TargetUser?.Id}?token={HttpUtility.UrlEncode(passwordResetToken)}";    
            }

            if (passwordChanged == true)
            {
                _varPasswordChanged.Data = true;
            }
        }

        // All seven variables are registered on every call, including those whose Data was not set
        // by this call.
        AddMessageVariables(new List<TorroZoMessageVariable> { _varTargetUser
                                                            , _varTargetUserContact
                                                            , _varActivationLink
                                                            , _varRegistrationType
                                                            , _varTargetUserCustomer
                                                            , _varPasswordResetLink
                                                            , _varPasswordChanged
        });

        return this;
    }

    public override void ValidateMandatoryParams()
    {
        // A null TargetUser fails here with the security exception, because a null Id never equals
        // SystemEntityRecordId. The next check therefore only sees ids that match, for example
        // both 0.
        if(TargetUser?.Id != SystemEntityRecordId)
            throw new TorroZoSecurityException("System Entity Record Id does not match with target entity object");
        if(TargetUser?.Id <= 0) throw new TorroZoException("User Registration Message require injecting additional params using InjectParams() method.");
    }
    public override List<TorroZoMessageVariable> PopulateMessageVariables()
    {
        // DotLiquid's Template.RegisterSafeType is static, so this registration applies
        // process-wide. The enum renders as its name through ToString.
        Template.RegisterSafeType(typeof(SiteUserRegistrationType), o => o.ToString());
        return base.PopulateMessageVariables();
    }
}
