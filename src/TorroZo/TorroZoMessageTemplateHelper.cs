/*
 * Builds the named variables that a DotLiquid message template is rendered with, for a workflow
 * trigger tied to an account, operator, site and sales channel. The constructor resolves each
 * context object from a passed instance or by id lookup, falling back through objects resolved
 * before it, and copies them into the protected variable fields. GenerateInput registers which
 * types and properties templates may read, collects the variables into MessageVariables, runs the
 * subclass's ValidateMandatoryParams and merges everything into a dictionary keyed by variable
 * name. Subclasses supply the validation and can add their own variables through
 * AddMessageVariables.
 */
using DotLiquid;
using MimeKit;
using TorroZo.Common.Accounts;
using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Entities;
using TorroZo.Common.Messaging;
using TorroZo.Common.Payments;
using TorroZo.Common.Sales;
using TorroZo.Common.Sites;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;
using TorroZo.Core.Accounts;
using TorroZo.Core.Messaging.TemplateHelpers;
using TorroZo.Core.Sales;
using TorroZo.Core.Sites;
using TorroZo.Core.Users;

namespace TorroZo;

public abstract class TorroZoMessageTemplateHelper : IOEliteMessageTemplateHelper
{
    #region variable definitions

    public WorkflowExecutionTriggerType TriggerType { get; set; }

    public string EntityFullClassName { get; set; }


    //Pre-render details
    public TorroZoAccount OwnerAccount { get; set; }

    /// <summary>
    /// Yields 0 while OwnerAccount is unset, which is still the case during the first constructor
    /// lookup.
    /// </summary>
    public long OwnerAccountId => OwnerAccount?.Id ?? 0;

    public long CustomEntityId { get; set; }

    public TorroZoUser OperatorUser { get; set; }

    /// <summary>
    /// Falls back to the owner account's primary admin user when no operator user is resolved; with
    /// OperatorUser null and PrimaryAdminUserId 42 this is 42, and 0 when neither exists.
    /// </summary>
    public long OperatorUserId => OperatorUser?.Id ?? OwnerAccount?.PrimaryAdminUserId ?? 0;

    public Contact OperatorUserContact { get; set; }

    /// <summary>
    /// Fallback chain: the resolved contact, else the operator user's associated contact, else the
    /// owner account's primary admin contact, else 0.
    /// </summary>
    public long OperatorUserContactId => OperatorUserContact?.Id ?? OperatorUser?.AssociatedContactId ?? OwnerAccount?.PrimaryAdminUserContactId ?? 0;

    /// <summary>
    /// Get-only, so it can be assigned only in the constructor; templates see it as site_settings.
    /// </summary>
    public EntityFieldValueCollection SiteSettings { get; }

    public OSite Site { get; set; }

    /// <summary>
    /// Uses the account's default site until a Site is resolved.
    /// </summary>
    public long SiteId => Site?.Id ?? OwnerAccount?.DefaultSiteId ?? 0;


    //Post-render details
    public SalesChannel SalesChannel { get; set; }

    /// <summary>
    /// Prefers the resolved channel, then the channel attached to the resolved site.
    /// </summary>
    public long SalesChannelId => SalesChannel?.Id ?? Site?.SalesChannelId ?? 0;

    /// <summary>
    /// At least one of this and CustomEntityRecordId must be positive or the constructor throws.
    /// </summary>
    public long SystemEntityRecordId { get; set; }

    public long CustomEntityRecordId { get; set; }

    /// <summary>
    /// Null until PopulateMessageVariables or AddMessageVariables first runs.
    /// </summary>
    public List<TorroZoMessageVariable> MessageVariables { get; protected set; }

    #endregion

    #region variables

    /// <summary>
    /// These are instance field initializers, so each helper holds its own variable objects; the
    /// constructor fills their Data.
    /// </summary>
    protected readonly TorroZoMessageVariable _varTriggerType = new TorroZoMessageVariable
    {
        Name = "Trigger Type",
        Description = "Message Trigger Type",
        VariableName = "trigger_type",
        DataFullClassName = typeof(WorkflowExecutionTriggerType).FullName,
    };

    /// <summary>
    /// Data is read from OeCore.Instance when the helper is created, not when a template renders.
    /// </summary>
    protected readonly TorroZoMessageVariable _varTorroZoPortalUrl = new TorroZoMessageVariable
    {
        Name = "TorroZo Management Portal Url",
        Description = "Url of the TorroZo Management Portal",
        VariableName = "portal_url",
        Data = OeCore.Instance.TorroZoPortalUrl,
        DataFullClassName = typeof(string).FullName,
    };

    protected readonly TorroZoMessageVariable _varAccount = new TorroZoMessageVariable
    {
        Name = "Account",
        Description = "Account details",
        VariableName = "account",
        DataFullClassName = typeof(TorroZoAccount).FullName,
    };

    protected readonly TorroZoMessageVariable _varSite = new TorroZoMessageVariable
    {
        Name = "Site",
        Description = "Website Object (available when user is created through a website)",
        VariableName = "site",
        DataFullClassName = typeof(OSite).FullName,
    };

    protected readonly TorroZoMessageVariable _varSiteSettings = new TorroZoMessageVariable
    {
        Name = "Site Settings",
        Description = "Site Settings Object (available when user is created through a website)",
        VariableName = "site_settings",
        DataFullClassName = typeof(EntityFieldValueCollection).FullName,
    };


    protected readonly TorroZoMessageVariable _varOperatorUser = new TorroZoMessageVariable
    {
        Name = "Operator User",
        Description = "User object of the operating user (available when operator user is provided)",
        VariableName = "operator_user",
        DataFullClassName = typeof(TorroZoUser).FullName,
    };

    protected readonly TorroZoMessageVariable _varOperatorContact = new TorroZoMessageVariable
    {
        Name = "Operator User Contact",
        Description = "Contact object of the operating user (available when operator user is provided)",
        VariableName = "operator_contact",
        DataFullClassName = typeof(Contact).FullName,
    };

    #endregion

    #region Constructors

    protected TorroZoMessageTemplateHelper(WorkflowExecutionTriggerType triggerType, long ownerAccountId = 0,
        long customEntityId = 0,
        long operatorUserId = 0,
        long operatorContactId = 0,
        long siteId = 0,
        long salesChannelId = 0,
        long systemEntityRecordId = 0,
        long customEntityRecordId = 0, string entityFullClassName = null,
        TorroZoUser operatorUser = null, Contact operatorContact = null,
        OSite site = null, TorroZoAccount ownerAccount = null,
        EntityFieldValueCollection siteSettings = null,
        SalesChannel salesChannel = null)
    {
        // Throws only when an account object is passed whose Id is zero or below and
        // ownerAccountId is also zero or below; a null account is not rejected here.
        if (ownerAccountId <= 0 && ownerAccount is { Id: <= 0 })
        {
            throw new TorroZoException("Either owner account or owner account id should be provided");
        }

        // The order of these lookups matters because each fallback id reads objects assigned above
        // it. Here OwnerAccount is not yet assigned, so OwnerAccountId is still 0.
        OwnerAccount = ownerAccount ?? AccountManager.GetAccountAsync(ownerAccountId > 0 ? ownerAccountId : OwnerAccountId).WaitAndGetResult();
        TriggerType = triggerType;
        CustomEntityId = customEntityId;
        // A passed object wins over any id; otherwise a positive operatorUserId is used, else
        // OperatorUserId, which can now fall back to the owner account's primary admin user.
        OperatorUser = operatorUser ?? TorroZoUserManager.GetUserAsync(operatorUserId > 0 ? operatorUserId : OperatorUserId).WaitAndGetResult();
        // OperatorUser is set by now, so the fallback id comes from its associated contact before
        // the account's admin contact.
        OperatorUserContact = operatorContact ?? TorroZo.Core.Users.ContactManager.GetContactAsync(operatorContactId > 0 ? operatorContactId : OperatorUserContactId).WaitAndGetResult();
        // With siteId 0 and no site passed, the owner account's DefaultSiteId is used.
        Site = site ?? TorroZo.Core.Sites.OSiteManager.GetSiteAsync(siteId > 0 ? siteId : SiteId).WaitAndGetResult();
        // SiteId now reflects the Site resolved just above, so the settings belong to the chosen
        // site.
        SiteSettings = siteSettings ?? OSiteManager.GetSiteSettingsAsync(SiteId).WaitAndGetResult();
        // Falls back to the resolved Site's SalesChannelId, which is why Site has to be set first.
        SalesChannel = salesChannel ?? SalesChannelManager.GetSalesChannelAsync(salesChannelId > 0 ? salesChannelId : SalesChannelId).WaitAndGetResult();
        CustomEntityRecordId = customEntityRecordId;
        SystemEntityRecordId = systemEntityRecordId;
        EntityFullClassName = entityFullClassName;

        //Additional section to check data validity
        if (SystemEntityRecordId <= 0 && CustomEntityRecordId <= 0)
        {
            throw new TorroZoException("Require presence of either System Entity Record Id or Custom Entity Record Id");
        }

        // Copying into the variable fields makes the resolved objects readable by templates under
        // their variable names.
        _varOperatorUser.Data = OperatorUser;
        _varOperatorContact.Data = OperatorUserContact;
        _varSiteSettings.Data = SiteSettings;
        _varAccount.Data = OwnerAccount;
        _varSite.Data = Site;
        _varTriggerType.Data = TriggerType;
    }

    #endregion


    #region populating variables

    /// <summary>
    /// GenerateInput calls this after PopulateMessageVariables, so implementations can inspect the
    /// populated variables.
    /// </summary>
    public abstract void ValidateMandatoryParams();

    /// <summary>
    /// Registrations go to DotLiquid's static Template settings, so they apply to every template in
    /// the process and are repeated on each call.
    /// </summary>
    public virtual List<TorroZoMessageVariable> PopulateMessageVariables()
    {
        #region registering safe object types

        // Enums are exposed to templates as their name text rather than as objects.
        Template.RegisterSafeType(typeof(Enum), o => o.ToString());
        Template.RegisterSafeType(typeof(WorkflowExecutionTriggerType), o => o.ToString());
        Template.RegisterSafeType(typeof(OrderStatus), o => o.ToString());
        Template.RegisterSafeType(typeof(PaymentStatus), o => o.ToString());
        Template.RegisterSafeType(typeof(TorroZo.Common.Shipping.ShippingFulfillmentStatus), o => o.ToString());
        Template.RegisterSafeType(typeof(PaymentType), o => o.ToString());
        Template.RegisterSafeType(typeof(PaymentSolutionType), o => o.ToString());
        Template.RegisterSafeType(typeof(EntityStatus), o => o.ToString());


        // For each object type registered with a name list, templates can read only the listed
        // properties; other members are not exposed.
        Template.RegisterSafeType(typeof(EntityField), new[]
        {
            "Id", "Status", "Name", "Alias", "IsMandatory", "FieldType", "FieldEntityType", "FieldGroupName",
            "FieldDefaultValue", "FieldPlaceholder", "FieldHintMessage", "SortOrder", "ValueSettings",
            "ValueRegularExpression", "ValueRegularExpressionErrorMessage", "CustomEntityType"
        });

        Template.RegisterSafeType(typeof(EntityFieldValue), new[]
        {
            "Id", "Status", "EntityFieldId", "Name", "ShortStringValue", "LongStringValue", "NumericValue",
            "DateTimeUtcValue", "IsFieldDefinitionValue", "EntityFieldType", "EntityFieldName", "EntityFieldAlias",
            "EntityFieldSortOrder", "EntityFieldGroupName", "EntityType", "CustomEntityType", "ValueInString"
        });

        Template.RegisterSafeType(typeof(EntityFieldValueCollection), new[]
        {
            "TotalRecordsCount"
        });

        Template.RegisterSafeType(typeof(TorroZoUser), new[]
        {
            "Id", "Status", "Username", "Email", "PhoneNumber", "PhoneNumberConfirmed"
        });

        Template.RegisterSafeType(typeof(Contact), new[]
        {
            "Id", "FirstName", "LastName", "DateOfBirthUtc", "PrimaryEmail", "ContactRoleType", "IsDelegatedIfa",
            "AssociatedUserEmail",
            "Status", "AssignedToUserContactFirstName", "AssignedToUserContactLastName"
        });

        Template.RegisterSafeType(typeof(TorroZoAccount), new[]
        {
            "Id", "Status", "Name", "AccountType", "ProductPriceVatCalculationType", "DefaultCurrencyDisplay",
            "DefaultCurrencyThreeLetterCode", "DefaultCountryName",
            "PrimaryAdminUserId", "PrimaryAdminUserContactId", "PrimaryAdminUserEmail",
            "PrimaryAdminUserContactFirstName", "PrimaryAdminUserContactLastName",
        });


        Template.RegisterSafeType(typeof(MailAccount), new[]
        {
            "Id", "Status", "Name", "DisplayName", "IsExternalAccount", "EmailAddress",
            "IntegratedMailAccountUserId", "OwnerAccountId", "OwnerUserId", "CreatedOnUtc",
            "LastSpamReportSentOnUtc",
        });


        Template.RegisterSafeType(typeof(MailboxAddress), new[]
        {
            "Name", "Address",
        });


        Template.RegisterSafeType(typeof(TorroZoMailMessageCourierWithMessageDetails), new[]
        {
            "FromAddress", "AttachmentFiles", "HtmlBody", "TextBody", "SearchIndexId", "TorroZoMessageId",
            "OriginalEmailMessageId", "OriginalEmailResentMessageId",
            "RequireMarkAsSentIfSuccessful", "CreatedOnUtc", "Subject", "Score",
        });


        Template.RegisterSafeType(typeof(Address), new[]
        {
            "Id", "Name", "ContactFullName", "ContactPhoneNumber", "AddressLine1", "AddressLine2", "AddressLine3",
            "TownCity", "ZipPostcode",
            "StageProvince", "Country", "CountryId", "Status", "OwnerAccountId", "OwnerAccountName", "OwnerCustomerName",
            "OwnerContactId",
            "OwnerContactFirstName", "OwnerContactLastName", "IsDefaultAccountAddress", "IsDefaultContactAddress",
            "IsDefaultCustomerAddress"
        });

        Template.RegisterSafeType(typeof(OSite), new[]
        {
            "Id", "Status", "Name", "AccountId", "ActiveThemeName", "ActiveThemeId", "DefaultDomainName",
            "SiteLogoDirectAccessDomain",
            "SiteLogoDirectAccessPath", "SiteLogoFileItemId", "DefaultCurrencyThreeLetterCode",
            "DefaultCurrencyDisplay","DefaultCountryName",
        });

        Template.RegisterSafeType(typeof(SalesOrder), new[]
        {
            "Id", "Status", "OrderStatus", "PaymentStatus", "FulfillmentStatus",
            "AccountId", "SalesChannelId", "CustomerId", "CustomerContactId", "CurrencyRateToBaseCurrency",
            "CustomerVatNumber", "ItemsSubtotalExclTax", "ItemsSubtotalTax", "ItemLevelDiscountExclTax",
            "OrderLevelDiscountExclTax", "OrderLevelDiscountTax", "ShippingCostExclTax", "ShippingCostTax",
            "ShippingCostDiscountTax",
            "ShippingCostDiscountExclTax", "PaymentAdditionalChargesExclTax", "PaymentAdditionalChargesTax",
            "OrderTotalExclTax", "OrderTotalTax",
            "CreatedOnUtc", "UpdatedOnUtc", "OrderTotal", "ShippingMethodId", "ShippingMethodName",
            "OperatorUserContactFirstName", "OperatorUserContactLastName",
            "CurrencyDisplay", "BaseCurrencyDisplay", "CurrencyThreeLetterCode",
            "CustomerName","CustomerContactFirstName", "CustomerContactLastName", "CustomerEmail",
            "CustomerContactEmail", "CustomerContactUserEmail", "CustomerContactUsername",
            "CustomerContactMobileNumber","CustomerPhoneNumber",
            "PaymentSolutionType","OrderItems","PaymentSolutionName","CustomerNote","CustomerVatNumber",
            "TotalUnit",
        });

        Template.RegisterSafeType(typeof(PaymentTransaction), new[]
        {
            "Id", "Status", "PaymentStatus", "CurrencyId", "BaseCurrencyId", "PaymentMethodId",
            "CurrencyRateToBaseCurrency",
            "Amount", "PaymentType", "CreatedOnUtc", "UpdatedOnUtc", "AccountId", "CustomerId", "SalesOrderId",
            "PaymentSolutionType", "PaymentSolutionId", "CurrencyThreeLetterCode", "AccountName"
        });


        Template.RegisterSafeType(typeof(SalesOrderItem), new[]
        {
            "Id", "Status", "OrderId",
            "ProductId", "ProductVariantId", "ItemName", "Quantity",
            "MeasureUnitName", "MeasureVolumeInBaseUnit", "UnitPriceExclTax", "UnitPriceTax",
            "SubtotalExclTax", "SubtotalTax", "Discount", "TaxRate", "ProductAttributeValues",
            "DefaultPictureFileItemId", "DefaultPictureDirectAccessDomain", "DefaultPictureDirectAccessPath",
            "ProductVariantName", "ProductSku", "ProductVariantSku"
        });


        Template.RegisterSafeType(typeof(Customer), new[]
        {
            "Id", "Name", "Status", "CreatedOnUtc", "City", "Country", "OfficePhone", "WebsiteUrl", "PrimaryEmail",
            "OwnerAccountName", "AssociatedAccountName"
        });

        Template.RegisterSafeType(typeof(TorroZo.Common.Promotions.Promotion), new[]
        {
            "Id", "Status", "AccountId", "Name", "PromotionType", "DiscountType", "Discount", "RequirePromotionCode",
            "AssociatedSiteId", "AssociatedSalesChannelId", "PromotionStartOnUtc", "PromotionEndOnUtc"
        });


        #endregion

        #region registering filters

        // Makes the filters defined on FormatFilter available to templates.
        Template.RegisterFilter(typeof(FormatFilter));

        #endregion

        #region Data parameters

        // Because AddMessageVariables keeps the first variable per name, a subclass that adds its
        // own before calling this base method keeps them over these, and repeated calls add no
        // duplicates.
        AddMessageVariables(new List<TorroZoMessageVariable>
        {
            _varTriggerType,
            _varTorroZoPortalUrl,
            _varAccount, _varSite, _varOperatorUser, _varOperatorContact, _varSiteSettings,
        });

        return MessageVariables;

        #endregion
    }

    /// <summary>
    /// Merges by VariableName: a name already present is left untouched, and within one batch the
    /// first occurrence wins. The list is created even when the batch is null or empty.
    /// </summary>
    protected void AddMessageVariables(IReadOnlyCollection<TorroZoMessageVariable> newVariables)
    {
        MessageVariables ??= new List<TorroZoMessageVariable>();
        if (newVariables is not { Count: > 0 }) return;
        foreach (var variable in newVariables)
        {
            if (MessageVariables.FirstOrDefault(item => item.VariableName == variable.VariableName) is { })
            {
                //Do nothing for variable if it already exists
            }
            else
            {
                MessageVariables.Add(variable);
            }
        }
    }

    public virtual Dictionary<string, TorroZoMessageVariable> GenerateInput(
        Dictionary<string, TorroZoMessageVariable> existingInputObj = null)
    {
        // Populating before validation lets ValidateMandatoryParams rely on the variables being in
        // place.
        PopulateMessageVariables();
        ValidateMandatoryParams();

        // A passed dictionary is mutated and returned; keys the helper also defines are replaced
        // and the rest are kept. With caller keys account and order, account is overwritten by the
        // helper's variable and order stays.
        existingInputObj ??= new Dictionary<string, TorroZoMessageVariable>();
        //Populate all available and passed variables into the template for rendering
        GetAvailableVariables().ForEach(item =>
        {
            if (existingInputObj.ContainsKey(item.VariableName))
                existingInputObj[item.VariableName] = item;
            else
                existingInputObj.Add(item.VariableName, item);
        });

        return existingInputObj;
    }


    public List<TorroZoMessageVariable> GetAvailableVariables()
    {
        // Populates only on first use; once MessageVariables exists it is returned without
        // registering types again.
        return MessageVariables ?? PopulateMessageVariables();
    }

    #endregion
}
