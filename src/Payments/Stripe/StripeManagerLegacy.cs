/*
 * Older Stripe path: it picks the API key by environment, creates a Stripe customer from the email
 * alone, runs a confirmed card setup intent for a newly created customer, and charges a customer
 * directly through the Charges API. Each Stripe service is built from stripeConfigData.Client().
 */
using TorroZo.Common.Addresses;
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Stripe;
using Stripe;

namespace TorroZo.Core.Payments.Stripe;

public class StripeManagerLegacy
{
    
    public static string? GetStripeApiKey(StripeConfigData stripeConfigData)
    {
        // IsProduction equal to false selects TestSecretKey; any other value selects the live
        // SecretKey.
        return (stripeConfigData.IsProduction == false) ? stripeConfigData.TestSecretKey
            : stripeConfigData.SecretKey;
    }
    /// <summary>
    /// Always creates a new Stripe customer. It returns a setting holding only CustomerId, or null
    /// when no customer id comes back or anything throws.
    /// </summary>
    public static async Task<StripePaymentMethodSetting?> CreateNewSetupIntentAsync(StripeConfigData stripeConfigData,
        PaymentCardData cardData, TorroZo.Common.Customers.Customer customer , string? scaAuthenticationReturnUrl = null)
    {
        try
        {
            var stripeCustomer = await CreateStripeCustomerAsync(stripeConfigData, customer, cardData);
            if (stripeCustomer is not null && stripeCustomer.Id.IsNotNullOrEmpty())
            {
                var setupIntentService = new SetupIntentService(client: stripeConfigData.Client());
                // Confirm = true has Stripe confirm the setup intent as part of creating it, and
                // the return URL serves card authentication.
                await setupIntentService.CreateAsync(options: new SetupIntentCreateOptions
                {
                    AllowedPaymentMethodTypes = new List<string>
                    {
                        "card"
                    },
                    Confirm = true,
                    Customer = stripeCustomer.Id,
                    ReturnUrl = scaAuthenticationReturnUrl
                });
                return new StripePaymentMethodSetting()
                {
                    CustomerId = stripeCustomer.Id,
                };
                
            }
        }
        catch (Exception ex)
        {
            OeCore.LogError(ex.Message, ex);
        }

        return null;
    }
    public static Task<Customer?> CreateStripeCustomerAsync(StripeConfigData stripeConfigData, TorroZo.Common.Customers.Customer customer
        , PaymentCardData? cardData = null)
    {
        try
        {
            var customerService = new CustomerService(stripeConfigData.Client());
            CustomerCreateOptions createOptions = new CustomerCreateOptions
            {
                Email = customer.PrimaryEmail,
            };
            return customerService.CreateAsync(createOptions);
        }
        catch (Exception ex)
        {
            OeCore.LogError(ex.Message, ex);
        }

        return Task.FromResult<Customer?>(null);
    }

    public static Task<Charge?>? Charge(StripeConfigData stripeConfigData
        , StripePaymentMethodSetting paymentSettings, decimal amount, string currencyThreeLetterCode
        , bool captureImmediately = true)
    {
        // When config or settings are null, the method returns null itself rather than a task with
        // a null result, so callers must check before awaiting.
        if (stripeConfigData is not null && paymentSettings is not null)
        {
            var chargeService = new ChargeService(stripeConfigData.Client());
            // Amount is truncated, not rounded, to the minor unit: 12.349 gives 1234.9 and then
            // 1234. With captureImmediately false, the charge is only authorised.
            return chargeService.CreateAsync(options: new ChargeCreateOptions()
            {
                Customer = paymentSettings.CustomerId,
                Amount = (int)(amount * 100),
                Currency = currencyThreeLetterCode,
                Capture = captureImmediately
            });
        }

        return null;
    }
}
