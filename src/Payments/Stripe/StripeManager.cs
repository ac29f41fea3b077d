/*
 * Talks to Stripe through Stripe.net services, each built on stripeConfigData.Client(). It creates
 * Stripe customers, card setup intents and payment intents, and reads intents back by id. Setting
 * up a card first looks for the customer's active or main Stripe saved payment method and reuses
 * the Stripe customer id stored in its JSON settings. Only when no such method exists does it
 * create a new Stripe customer, and a setup intent is made only once a customer id is known.
 * Failures in the creating methods are logged through OeCore.LogError and end in a null or partly
 * filled result instead of an exception.
 */
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Stripe;
using Stripe;

namespace TorroZo.Core.Payments.Stripe;

public class StripeManager
{
    /// <summary>
    /// The try only covers building the request. The task is returned without await, so an error
    /// raised by the Stripe call itself reaches whoever awaits it, not this catch.
    /// </summary>
    public static Task<Customer?> CreateStripeCustomerAsync(StripeConfigData stripeConfigData, TorroZo.Common.Customers.Customer customer
        , PaymentCardData? cardData = null)
    {
        try
        {
            var customerService = new CustomerService(stripeConfigData.Client());
            AddressOptions? stripeAddressOptions = new AddressOptions()
            {
                Line1 = cardData?.AddressLine1,
                Line2 = cardData?.AddressLine2,
                City = cardData?.AddressTownCity,
                Country = cardData?.AddressCountry,
                State = cardData?.AddressStateProvince,
                PostalCode = cardData?.AddressZipPostcode
            };
            
            CustomerCreateOptions createOptions = new CustomerCreateOptions
            {
                Email = customer.PrimaryEmail,
                Name = customer.Name,
                Phone = customer.OfficePhone,
            };
            // An address is sent only when Line1 is non-empty. With no card data every address
            // field is null, and the customer is created with email, name and office phone only.
            if (stripeAddressOptions is not null && stripeAddressOptions.Line1?.IsNotNullOrEmpty() == true)
            {
                createOptions.Address = stripeAddressOptions;
            }
            return customerService.CreateAsync(createOptions);
        }
        catch (Exception ex)
        {
            OeCore.LogError(ex.Message, ex);
        }
        return Task.FromResult<Customer?>(null);
    }

    public static async Task<StripePaymentMethodSetting?> CreateSetupIntendAsync(
        StripeConfigData stripeConfigData
        , PaymentCardData cardData
        , TorroZo.Common.Customers.Customer customer
        , string? scaReturnUrl = null)
    {
        // The returned setting is never null. CustomerId and SetupIntent stay unset when the
        // customer is null or has Id ≤ 0, when config is null, when no customer id is found, or
        // when an exception occurs.
        var stripePaymentMethodSetting = new StripePaymentMethodSetting();
        if (customer?.Id > 0 && stripeConfigData is not null)
        {
            try
            {
                // Only the first Stripe method with status Active or Main counts, and a null list
                // from GetPaymentMethodsAsync is treated as no match.
                var existingSavedPaymentMethod = (
                    await PaymentMethodManager.GetPaymentMethodsAsync(0, 0, vendorAccountId: customer.OwnerAccountId,
                        customerId: customer.Id))
                    ?.FirstOrDefault(item => item.SolutionType == PaymentSolutionType.Stripe
                                             && item.Status is EntityStatus.Active or EntityStatus.Main);
                if (existingSavedPaymentMethod is not null && existingSavedPaymentMethod.Id > 0)
                {
                    StripePaymentMethodSetting? stripePaymentMethodSettings =
                        existingSavedPaymentMethod
                            .MethodSettingJson
                            .JsonDeserialize<StripePaymentMethodSetting>();
                    // If a matching saved method exists but its JSON carries no customer id, no
                    // new customer is created, so no setup intent follows.
                    if (stripePaymentMethodSettings is not null &&
                        stripePaymentMethodSettings.CustomerId.IsNotNullOrEmpty())
                    {
                        stripePaymentMethodSetting.CustomerId = stripePaymentMethodSettings.CustomerId;
                    }
                }
                else
                {
                    Customer? stripeCustomer = await CreateStripeCustomerAsync(stripeConfigData, customer, cardData);
                    if (stripeCustomer is not null && stripeCustomer.Id.IsNotNullOrEmpty())
                    {
                        stripePaymentMethodSetting.CustomerId = stripeCustomer.Id;
                    }
                }

                // The setup intent is limited to cards and bound to the customer id, with
                // scaReturnUrl passed through as its return URL.
                if(stripePaymentMethodSetting.CustomerId.IsNotNullOrEmpty())
                {
                    var setupIntentService = new SetupIntentService(client: stripeConfigData.Client());
                    stripePaymentMethodSetting.SetupIntent = await setupIntentService.CreateAsync(
                        options: new SetupIntentCreateOptions()
                        {
                            Customer = stripePaymentMethodSetting.CustomerId!,
                            AllowedPaymentMethodTypes = ["card"],
                            ReturnUrl = scaReturnUrl
                        });
                }
            }
            catch (Exception e)
            {
                OeCore.LogError(e.Message + "\n---\n" + e.StackTrace, e);
            }
        }

        return stripePaymentMethodSetting;
    }

    public static async Task<PaymentIntent?> CreatePaymentIntentAsync(
        StripeConfigData stripeConfigData
        , StripePaymentMethodSetting paymentSettings
        , decimal amount
        , string currencyThreeLetterCode
        , bool captureImmediately = true
        , string? scaReturnUrl = null)
    {
        PaymentIntent? paymentIntent = null;
        // A stored intent still in "requires_action" is handed back as is, so a pending customer
        // authentication is resumed instead of a second intent being created.
        if (paymentSettings?.PaymentIntent is not null
            && paymentSettings.PaymentIntent.Status == "requires_action")
        {
            return paymentSettings.PaymentIntent;
        }
        // Null is returned when config is null, amount is zero or negative, the currency is empty,
        // or the Stripe call throws.
        if (stripeConfigData is not null && amount > 0 && currencyThreeLetterCode.IsNotNullOrEmpty())
        {
            try
            {
                var paymentIntentService = new PaymentIntentService(client: stripeConfigData.Client());
                // Amount is in the currency's minor unit: 12.345 becomes 1234.5, rounded to 1234
                // by banker's rounding. Without captureImmediately the payment is only authorised
                // (manual capture); with it, Stripe's default capture applies.
                paymentIntent = await paymentIntentService.CreateAsync(options: new PaymentIntentCreateOptions()
                {
                    Amount = (int)(Math.Round(amount * 100)),
                    Customer = paymentSettings.CustomerId,
                    Currency = currencyThreeLetterCode,
                    CaptureMethod = captureImmediately ? null : "manual",
                    ReturnUrl = scaReturnUrl,
                });
            }
            catch (Exception ex)
            {
                OeCore.LogError(ex.Message+ "\n---\n" + ex.StackTrace, ex);
            }
            
        }
        return paymentIntent;
    }

    /// <summary>
    /// Both getters return a completed null task when config is null or the id is empty. Otherwise
    /// the Stripe task is returned unawaited, and its errors reach the caller.
    /// </summary>
    public static Task<PaymentIntent?> GetPaymentIntentAsync(StripeConfigData? stripeConfigData
        , string? paymentIntentId)
    {
        if (stripeConfigData is not null && paymentIntentId.IsNotNullOrEmpty())
        {
            var paymentIntentService = new PaymentIntentService(client: stripeConfigData.Client());
            return paymentIntentService.GetAsync(paymentIntentId);
        }
        return Task.FromResult<PaymentIntent?>(null);
    }
    public static Task<SetupIntent?> GetSetupIntentAsync(StripeConfigData? stripeConfigData
        , string? setupIntentId)
    {
        if (stripeConfigData is not null && setupIntentId.IsNotNullOrEmpty())
        {
            var setupIntentService = new SetupIntentService(client: stripeConfigData.Client());
            return setupIntentService.GetAsync(setupIntentId);
        }
        return Task.FromResult<SetupIntent?>(null);
    }
}
