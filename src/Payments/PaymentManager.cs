/*
 * Advances a stored payment transaction through the gateway chosen by its payment solution,
 * changing the transaction in place: its PaymentStatus, its serialised JsonTransactionResult and
 * its UpdatedOnUtc. ExecutePaymentAsync puts the transaction id into the return and cancel URL
 * templates, then branches on the solution type. PayPal creates or executes a payment, Worldpay
 * builds a hosted purchase URL, Global Payments serialises a hosted payment request, Braintree
 * either sells against a stored nonce or issues a client token, Stripe refreshes or creates
 * intents on the saved payment method, and cash/offline reads recorded receipts. The gateway
 * branches keep round-trip state in JsonTransactionResult, so a later call picks up what an
 * earlier call stored. CreatePaymentCardDataAsync is a separate entry that prepares card data for
 * Stripe or hands it back for on-account solutions.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Net.Security;
using System.Security.Cryptography;
using Braintree;
using BraintreeHttp;
using GlobalPayments.Api;
using GlobalPayments.Api.Builders;
using GlobalPayments.Api.Entities;
using GlobalPayments.Api.Services;
using Newtonsoft.Json;
using TorroZo.Common;
using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Directory;
using TorroZo.Common.Extensions;
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Braintree;
using TorroZo.Common.Payments.Cash;
using TorroZo.Common.Payments.Paypal;
using TorroZo.Common.Payments.Stripe;
using TorroZo.Common.Payments.Worldpay;
using TorroZo.Common.ResultModel;
using TorroZo.Common.ViewModels.Payments;
using TorroZo.Core.Addresses;
using TorroZo.Core.Countries;
using TorroZo.Core.Payments.Paypal;
using TorroZo.Core.Payments.Stripe;
using TorroZo.Core.Sales;
using PayPal.Core;
using TorroZo.Common.Sales;
using Stripe;
using Environment = Braintree.Environment;
using Payment = PayPal.v1.Payments.Payment;
using HostedService = GlobalPayments.Api.Services.HostedService;
using Customer = TorroZo.Common.Customers.Customer;

namespace TorroZo.Core.Payments;

/// <summary>
/// Holds only static methods and keeps no state between calls; everything a call needs comes from
/// its arguments, the stored JSON and the other managers it calls.
/// </summary>
public class PaymentManager
{
    /// <summary>
    /// Returns the same transaction object it was given, changed in place; the transaction is not
    /// saved here, so the caller must persist it. The flags decide intent where a gateway supports
    /// both, with attemptCharge taking precedence over attemptAuthorise.
    /// </summary>
    public static async Task<PaymentTransaction> ExecutePaymentAsync(
        PaymentTransaction paymentTransaction,
        PaymentSolution paymentSolution,
        bool attemptAuthorise = false,
        bool attemptCharge = false,
        string returnUrl = null,
        string cancelUrl = null,
        string createdViaDomainFqdn = null)
    {
        // Puts the transaction id into the templates so gateway redirects return to this
        // transaction, e.g. a template ending in "/{transId}" with Id 42 ends in "/42". Null or
        // empty URLs are passed on as they are.
        returnUrl = returnUrl.IsNotNullOrEmpty()
            ? returnUrl.Replace("{transId}", $"{paymentTransaction.Id}")
            : returnUrl;
        cancelUrl = cancelUrl.IsNotNullOrEmpty()
            ? cancelUrl.Replace("{transId}", $"{paymentTransaction.Id}")
            : cancelUrl;
        // With a null transaction or solution, a non-positive id, or both flags false, no gateway
        // is touched and the input is returned as it came in.
        if (paymentTransaction?.Id > 0 && paymentSolution?.Id > 0 && (attemptAuthorise || attemptCharge))
            switch (paymentSolution.SolutionType)
            {
                // The first call with no stored result creates a payment and stores its approval
                // link. Later calls find the stored payment and, given a payer id, execute it.
                // Either way the payment's state is mapped to PaymentStatus at the end.
                case PaymentSolutionType.PayPal:
                    // When the settings JSON yields no config, the whole branch is skipped and the
                    // transaction returns unchanged.
                    var paypalConfig = paymentSolution.SolutionSettingJson
                        .JsonDeserialize<PaypalWebApiConfigData>();

                    PayPalHttpClient paypalClient = null;

                    if (paypalConfig is not null)
                    {
                        // The same client id and secret are used in both modes; IsProduction only
                        // picks the live or sandbox environment.
                        paypalClient = paypalConfig.IsProduction
                            ? new PayPalHttpClient(new LiveEnvironment(paypalConfig.ClientId, paypalConfig.Secret))
                            : new PayPalHttpClient(new SandboxEnvironment(paypalConfig.ClientId, paypalConfig.Secret));
                        // A transaction without an order is priced as an empty order: its whole
                        // amount goes into the handling fee below.
                        var salesOrder =
                            await SalesOrderManager.GetSalesOrderAsync(paymentTransaction.SalesOrderId, true) ??
                            new SalesOrder();
                        // An order without a shipping address asks for address id 0.
                        var shippingAddress =
                            await AddressManager.GetAddressAsync(salesOrder?.ShippingAddressId ?? 0);

                        var total = paymentTransaction.Amount;
                        // Item subtotal and tax are taken net of item-level discounts, so that the
                        // detail lines sent below can add up to the total.
                        var subtotal = salesOrder.ItemsSubtotalExclTax - salesOrder.ItemLevelDiscountExclTax;
                        var tax = salesOrder.ItemsSubtotalTax - salesOrder.ItemLevelDiscountTax;
                        var shipping = salesOrder.ShippingCostExclTax + salesOrder.ShippingCostTax;
                        var shippingDiscount = salesOrder.ShippingCostDiscountExclTax +
                                               salesOrder.ShippingCostDiscountTax;
                        var handlingFee = salesOrder.PaymentAdditionalChargesTax +
                                          salesOrder.PaymentAdditionalChargesExclTax;
                        // Anything the order breakdown does not account for is folded into the
                        // handling fee. Example: total 100, subtotal 80, tax 16, shipping 0,
                        // discount 0, handling 0 gives 4 missing, so the handling fee becomes 4. A
                        // negative difference leaves the fee as it was.
                        var missingAmountInCalculations = total - subtotal - tax - shipping - shippingDiscount -
                                                         handlingFee;
                        if (missingAmountInCalculations > 0)
                            handlingFee = handlingFee + missingAmountInCalculations;

                        // The stored result has two layers: a PaymentTransactionResult whose
                        // JsonResult holds the PayPal Payment. Reusing it lets a second call
                        // execute the payment created by the first. When either layer is absent, a
                        // fresh payment is built.
                        Payment paypalPayment =
                            paymentTransaction.JsonTransactionResult.JsonDeserialize<PaymentTransactionResult>()
                                ?.JsonResult?.JsonDeserialize<Payment>();
                        if (paypalPayment is null)
                        {
                            // attemptCharge asks for a "sale", which captures at once. Otherwise
                            // "authorize" is sent, which only holds the funds.
                            paypalPayment = new Payment
                            {
                                Intent = attemptCharge
                                    ? "sale"
                                    : "authorize",
                                Transactions = new List<PayPal.v1.Payments.Transaction>
                                {
                                    new()
                                    {
                                        // Every amount is written with two decimals in the
                                        // invariant culture, so 12.5 is sent as "12.50" and never
                                        // as "12,50" under a comma-decimal culture.
                                        Amount = new PayPal.v1.Payments.Amount
                                        {
                                            Currency = paymentTransaction.CurrencyThreeLetterCode,
                                            Total = total.ToString("0.00", CultureInfo.InvariantCulture),
                                            Details = new PayPal.v1.Payments.AmountDetails
                                            {
                                                Subtotal = subtotal.ToString("0.00", CultureInfo.InvariantCulture),
                                                Tax = tax.ToString("0.00", CultureInfo.InvariantCulture),
                                                Shipping = shipping.ToString("0.00", CultureInfo.InvariantCulture),
                                                ShippingDiscount = shippingDiscount.ToString("0.00", CultureInfo.InvariantCulture),
                                                HandlingFee = handlingFee.ToString("0.00", CultureInfo.InvariantCulture)
                                            }
                                        },
                                        ItemList = salesOrder.ToPaypalItemList(shippingAddress),
                                        Custom =
                                            $"AccountId [{paymentTransaction.AccountId}], OrderId [{paymentTransaction.SalesOrderId}], CustomerId {paymentTransaction.CustomerId}",
                                    }
                                },
                                Payer = new PayPal.v1.Payments.Payer
                                {
                                    PaymentMethod = "paypal"
                                }
                            };
                        }

                        if (returnUrl.IsNotNullOrEmpty() || cancelUrl.IsNotNullOrEmpty())
                        {
                            // ??= keeps redirect URLs already present on a stored payment. When
                            // only one of the pair is supplied, the other is sent as an empty
                            // string.
                            paypalPayment.RedirectUrls ??= new PayPal.v1.Payments.RedirectUrls
                            {
                                CancelUrl = cancelUrl.IsNotNullOrEmpty() ? cancelUrl : "",
                                ReturnUrl = returnUrl.IsNotNullOrEmpty()
                                    ? returnUrl
                                    : ""
                            };
                        }

                        // The path is chosen by whether any result was stored before, not by the
                        // payment's state: an empty result means create, anything else means
                        // execute.
                        if (paymentTransaction.JsonTransactionResult.IsNullOrEmpty())
                        {
                            var requestPaypalPayment = new PayPal.v1.Payments.PaymentCreateRequest();
                            try
                            {
                                // paypalClient is set whenever this code runs, because the whole
                                // block sits inside the config check.
                                var paypalGatewayResponse =
                                    await paypalClient.Execute(requestPaypalPayment.RequestBody(paypalPayment));
                                paypalPayment = paypalGatewayResponse.Result<Payment>();
                                if (paypalPayment is not null)
                                {
                                    // The approval link's Href becomes ExtractedRedirectUrl, the
                                    // address the caller sends the buyer to so they can approve
                                    // the payment.
                                    var paypalResult = PaypalWebApiManager.FindApprovalLink(paypalPayment.Links);
                                    var paypalTransactionResult = new PaymentTransactionResult()
                                    {
                                        ExtractedRedirectUrl = paypalResult?.Href,
                                        JsonResult = paypalPayment.JsonSerialize(),
                                    };
                                    paymentTransaction.JsonTransactionResult = paypalTransactionResult.JsonSerialize();
                                    paymentTransaction.UpdatedOnUtc = DateTime.UtcNow;
                                }
                            }
                            catch (Exception e)
                            {
                                OeCore.LogError(e.Message);
                                // The serialised exception is stored as the result, so the failure
                                // stays attached to the transaction. The status mapping below then
                                // runs on the locally built payment.
                                paymentTransaction.JsonTransactionResult = e.JsonSerialize();
                            }
                        }
                        else if (paypalPayment.Id.IsNotNullOrEmpty())
                        {
                            // The payment id comes from the payment stored by the earlier create
                            // call.
                            var executeRequest = new PayPal.v1.Payments.PaymentExecuteRequest(paypalPayment.Id);
                            // The caller must have put the payer id into MetaData under "payerId"
                            // after the buyer approved. Without it nothing is executed, and the
                            // stored payment's state is still mapped below.
                            var payerId = paymentTransaction.MetaData?["payerId"] as string;
                            if (payerId.IsNotNullOrEmpty())
                            {
                                try
                                {
                                    var response =
                                        await paypalClient.Execute(executeRequest.RequestBody(
                                            new PayPal.v1.Payments.PaymentExecution
                                            {
                                                PayerId = payerId
                                            }));
                                    // On success the executed payment replaces the stored one,
                                    // both for the mapping below and in the saved result.
                                    paypalPayment = response.Result<Payment>();
                                    if (paypalPayment is not null)
                                    {
                                        var paypalResult = PaypalWebApiManager.FindApprovalLink(paypalPayment.Links);
                                        var paypalTransactionResult = new PaymentTransactionResult()
                                        {
                                            ExtractedRedirectUrl = paypalResult?.Href,
                                            JsonResult = paypalPayment.JsonSerialize(),
                                        };
                                        paymentTransaction.JsonTransactionResult = paypalTransactionResult.JsonSerialize();
                                        paymentTransaction.UpdatedOnUtc = DateTime.UtcNow;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Only logged here: the stored result is kept, and
                                    // paypalPayment is still the stored payment for the status
                                    // mapping.
                                    OeCore.LogError(e.Message);
                                }
                            }
                        }

                        if (paypalPayment is not null)
                        {
                            // "approved" depends on what was asked for: Paid for a charge,
                            // Authorised for an authorisation. States not listed leave
                            // PaymentStatus as it was.
                            switch (paypalPayment.State)
                            {
                                case "approved":
                                    if (attemptCharge)
                                        paymentTransaction.PaymentStatus = PaymentStatus.Paid;
                                    else if (attemptAuthorise)
                                        paymentTransaction.PaymentStatus = PaymentStatus.Authorised;
                                    break;
                                case "captured":
                                case "completed":
                                    paymentTransaction.PaymentStatus = PaymentStatus.Paid;
                                    break;
                                case "authorized":
                                    paymentTransaction.PaymentStatus = PaymentStatus.Authorised;
                                    break;
                                case "refunded":
                                    paymentTransaction.PaymentStatus = PaymentStatus.Refunded;
                                    break;
                                case "partially_refunded":
                                    paymentTransaction.PaymentStatus = PaymentStatus.PartiallyRefunded;
                                    break;
                                case "denied":
                                    paymentTransaction.PaymentStatus = PaymentStatus.Failed;
                                    break;
                                case "voided":
                                    paymentTransaction.PaymentStatus = PaymentStatus.Void;
                                    break;
                            }
                        }
                    }

                    // Returns at once instead of breaking out of the switch, but the value is the
                    // same as the shared return at the end.
                    return paymentTransaction;
                // No gateway call is made. The branch only builds the hosted purchase page URL,
                // using the transaction id as cart id, and stores it for redirecting.
                // PaymentStatus is not changed.
                case PaymentSolutionType.Worldpay:
                    var worldpayData = paymentSolution.SolutionSettingJson
                        .JsonDeserialize<WorldpayData>();
                    if (worldpayData is not null)
                    {
                        // The host gets a "-test" suffix outside production. The description falls
                        // back to "Pay-Account-" plus the account id when there is no account
                        // name, e.g. account 7 gives "Pay-Account-7".
                        var worldpayPurchaseUrl = $"https://secure{(worldpayData.IsProduction
                            ? ""
                            : "-test")}.worldpay.com/wcc/purchase" +
                                                  $"?instId={worldpayData.InstallationId}" +
                                                  $"&cartId={paymentTransaction?.Id}" +
                                                  $"&amount={paymentTransaction.Amount}" +
                                                  $"&currency={paymentTransaction.CurrencyThreeLetterCode}" +
                                                  $"&desc={(paymentTransaction.AccountName.IsNotNullOrEmpty() ? paymentTransaction.AccountName : "Pay-Account-" + paymentTransaction.AccountId)}";

                        if (returnUrl.IsNotNullOrEmpty())
                        {
                            // The return URL is URL-encoded because it travels as the value of a
                            // query parameter.
                            worldpayPurchaseUrl += "&MC_callback=" + System.Web.HttpUtility.UrlEncode(returnUrl);
                        }

                        // Added only when the settings are not in production mode.
                        if (!worldpayData.IsProduction)
                        {
                            worldpayPurchaseUrl +=
                                "&testMode=100";
                        }

                        // The redirect URL is for the buyer. The response URL carries the
                        // transaction id and the caller's return URL on to the processing
                        // endpoint.
                        var worldpayResponse = new PaymentTransactionResult()
                        {
                            ExtractedRedirectUrl = worldpayPurchaseUrl,
                            ExtractedResponseUrl =
                                $"https://api.torrozo.io/payments/globalpayments/{paymentTransaction.Id}/process?returnUrl={returnUrl}",
                        };

                        paymentTransaction.JsonTransactionResult = worldpayResponse.JsonSerialize();
                        paymentTransaction.UpdatedOnUtc = DateTime.UtcNow;
                    }

                    break;
                // No money moves server-side here. The library's hosted service turns the charge
                // into request data that the client posts to the hosted page, and both are stored
                // in the result. PaymentStatus is not changed.
                case PaymentSolutionType.GlobalPayments:
                    var globalPaymentsData = paymentSolution.SolutionSettingJson
                        .JsonDeserialize<GlobalPaymentsWebApiConfigData>();
                    if (globalPaymentsData is not null)
                    {
                        // Credentials and service host come from the solution settings;
                        // IsProduction picks the live or sandbox host.
                        var gpEcomConfig = new GpEcomConfig
                        {
                            // Set credentials
                            MerchantId = globalPaymentsData.MerchantId,
                            AccountId = globalPaymentsData.AccountId,
                            SharedSecret = globalPaymentsData.Secret,
                            // Set services url
                            ServiceUrl =
                                $"https://pay{(globalPaymentsData.IsProduction ? "" : ".sandbox")}.realexpayments.com/pay",

                            // configure hostedpaymentconfig
                            HostedPaymentConfig = new HostedPaymentConfig
                            {
                                Version = "2"
                            }
                        };
                        if (returnUrl.IsNotNullOrEmpty())
                        {
                            // A caller-supplied returnUrl only acts as a switch: it is replaced by
                            // a fixed results endpoint keyed by transaction id, with the
                            // originating site passed as a query value. The api or api-sandbox
                            // host follows the platform's production flag, not the solution's
                            // IsProduction.
                            returnUrl =
                                $"https://{(OeCore.Instance.IsInProduction ? "api" : "api-sandbox")}.torrozo.io/shopping/payments/globalpayments/{paymentTransaction.Id}/results?site={createdViaDomainFqdn}";

                            gpEcomConfig.HostedPaymentConfig.ResponseUrl = returnUrl;
                        }


                        // AddressesMatch is false because billing and shipping are added as
                        // separate addresses below.
                        HostedPaymentData hostedPaymentData = new HostedPaymentData
                        {
                            CustomerEmail = paymentTransaction.PayerEmail,
                            CustomerPhoneMobile = paymentTransaction.PayerContactNumber,
                            AddressesMatch = false
                        };

                        // Both lookups run before the try block, so a failure here is not caught
                        // by its handler.
                        var billingAddress = await AddressManager.GetAddressAsync(paymentTransaction.BillingAddressId);
                        var shippingAddress =
                            await AddressManager.GetAddressAsync(paymentTransaction.ShippingAddressId);

                        try
                        {
                            var hostedService = new HostedService(gpEcomConfig);

                            var authorization = hostedService.Charge(paymentTransaction.Amount)
                                .WithCurrency(paymentTransaction.CurrencyThreeLetterCode)
                                .WithHostedPaymentData(hostedPaymentData);
                            // Internal country ids are turned into numeric ISO codes via the full
                            // country list. An unknown id leaves Country null.
                            var countries = await CountryManager.GetAllCountriesInSystemAsync();
                            // An address is added only when it was found with a positive id; a
                            // null lookup result is skipped.
                            if (billingAddress?.Id > 0)
                                authorization.WithAddress(new GlobalPayments.Api.Entities.Address()
                                {
                                    StreetAddress1 = billingAddress.AddressLine1,
                                    StreetAddress2 = billingAddress.AddressLine2,
                                    StreetAddress3 = billingAddress.AddressLine3,
                                    City = billingAddress.TownCity,
                                    State = billingAddress.StateProvince,
                                    PostalCode = billingAddress.ZipPostcode,
                                    Country = countries?.FirstOrDefault(item =>
                                        item.Id == billingAddress.CountryId)?.NumericIsoCode
                                }, AddressType.Billing);
                            if (shippingAddress?.Id > 0)
                                authorization.WithAddress(new GlobalPayments.Api.Entities.Address()
                                {
                                    StreetAddress1 = shippingAddress.AddressLine1,
                                    StreetAddress2 = shippingAddress.AddressLine2,
                                    StreetAddress3 = shippingAddress.AddressLine3,
                                    City = shippingAddress.TownCity,
                                    State = shippingAddress.StateProvince,
                                    PostalCode = shippingAddress.ZipPostcode,
                                    Country = countries?.FirstOrDefault(item =>
                                        item.Id == shippingAddress.CountryId)?.NumericIsoCode
                                }, AddressType.Shipping);
                            // Serialize produces the request data the hosted page expects, built
                            // from the config's credentials, amount, currency, contact data and
                            // addresses.
                            var serialisedAuthorisation = authorization.Serialize();
                            // ExtractedRedirectUrl is the hosted page the client posts to.
                            // ExtractedResponseUrl stays null when no returnUrl was given.
                            var finalResult = new PaymentTransactionResult()
                            {
                                JsonResult = serialisedAuthorisation,
                                ExtractedRedirectUrl = gpEcomConfig.ServiceUrl,
                                ExtractedResponseUrl = gpEcomConfig.HostedPaymentConfig.ResponseUrl,
                            };
                            paymentTransaction.JsonTransactionResult =
                                finalResult.JsonSerialize();
                            paymentTransaction.UpdatedOnUtc = DateTime.UtcNow;
                            authorization = null;
                        }
                        catch (Exception e)
                        {
                            // Only logged: the transaction keeps its previous result, status and
                            // update time.
                            OeCore.LogError(e.Message, e);
                        }
                    }

                    break;
                // Two steps across calls. When the stored result holds an AuthorizationToken (a
                // payment method nonce), a sale is attempted. When there is none, or the sale
                // fails, a new client token is generated and stored for the client. The gateway is
                // built even from missing settings, which then means sandbox mode with null
                // credentials.
                case PaymentSolutionType.Braintree:
                    var braintreeConfig = paymentSolution.SolutionSettingJson
                        .JsonDeserialize<BraintreeConfigData>();
                    var braintreeGateway = new BraintreeGateway
                    {
                        Environment = braintreeConfig?.IsProduction == true
                            ? Environment.PRODUCTION
                            : Environment.SANDBOX,
                        MerchantId = braintreeConfig?.IsProduction == true
                            ? braintreeConfig.MerchantId
                            : braintreeConfig?.TestMerchantId,
                        PublicKey = braintreeConfig?.IsProduction == true
                            ? braintreeConfig.PublicKey
                            : braintreeConfig?.TestPublicKey,
                        PrivateKey = braintreeConfig?.IsProduction == true
                            ? braintreeConfig.PrivateKey
                            : braintreeConfig?.PrivateKey
                    };
                    // The earlier result is reused so that the nonce and device data stored by the
                    // client are read here.
                    var braintreeTransactionResult =
                        paymentTransaction.JsonTransactionResult.JsonDeserialize<PaymentTransactionResult>() ??
                        new PaymentTransactionResult();
                    var tryGenerateNewToken = true;
                    if (braintreeTransactionResult.AuthorizationToken.IsNotNullOrEmpty())
                    {
                        // SubmitForSettlement captures at once, whichever of attemptAuthorise or
                        // attemptCharge was passed.
                        var request = new TransactionRequest
                        {
                            Amount = paymentTransaction.Amount,
                            PaymentMethodNonce = braintreeTransactionResult.AuthorizationToken,
                            DeviceData = braintreeTransactionResult.ClientFingerprint,
                            Options = new TransactionOptionsRequest()
                            {
                                SubmitForSettlement = true
                            }
                        };

                        var result = await braintreeGateway.Transaction.SaleAsync(request);

                        // On success the stored result is replaced by the Braintree transaction
                        // itself, not the wrapper. Settled, settling and submitted statuses mean
                        // Paid, AUTHORIZED means Authorised, and any other status leaves
                        // PaymentStatus unchanged.
                        if (result.IsSuccess())
                        {
                            tryGenerateNewToken = false;
                            var success = result.Target;
                            if (success.Status == TransactionStatus.SETTLED ||
                                success.Status == TransactionStatus.SETTLING ||
                                success.Status == TransactionStatus.SUBMITTED_FOR_SETTLEMENT)
                                paymentTransaction.PaymentStatus = PaymentStatus.Paid;
                            else if (success.Status == TransactionStatus.AUTHORIZED)
                                paymentTransaction.PaymentStatus = PaymentStatus.Authorised;

                            paymentTransaction.JsonTransactionResult = success.JsonSerialize();
                        }
                        else
                        {
                            // A failed sale keeps tryGenerateNewToken true, so a fresh client
                            // token is stored beside the old nonce for a retry.
                            paymentTransaction.PaymentStatus = PaymentStatus.Pending;
                        }
                    }

                    if (tryGenerateNewToken)
                    {
                        var newToken = await braintreeGateway.ClientToken.GenerateAsync();
                        braintreeTransactionResult.JsonResult = newToken;
                        paymentTransaction.JsonTransactionResult = braintreeTransactionResult.JsonSerialize();
                    }

                    // Set on every Braintree pass, whether a sale ran or only a token was issued.
                    paymentTransaction.UpdatedOnUtc = DateTime.UtcNow;
                    break;
                // The payment method's stored StripePaymentMethodSetting holds the setup and
                // payment intents. This branch refreshes or creates them, copies their ids and
                // client secrets into the transaction result for the client, saves the method, and
                // maps the payment intent's status.
                case PaymentSolutionType.Stripe:
                    var stripeConfig = paymentSolution.SolutionSettingJson
                        .JsonDeserialize<StripeConfigData>();
                    if (stripeConfig is not null)
                    {
                        var paymentMethod = await PaymentMethodManager.GetPaymentMethodAsync(paymentTransaction.PaymentMethodId);
                        // The earlier result is kept so that fields not set here survive the
                        // rewrite.
                        var paymentTransactionResult = paymentTransaction.JsonTransactionResult.JsonDeserialize<PaymentTransactionResult>() ?? new PaymentTransactionResult();
                        // The publishable key for the active mode is handed to the client along
                        // with the intent secrets.
                        paymentTransactionResult.StripePublicKey = stripeConfig.IsProduction ? stripeConfig.PublishableKey : stripeConfig.TestPublishableKey;
                        var skipConfirmFlag = false;
                        var paymentIntentCreateFlag = false;
                        // A transaction already Paid skips fetching both intents. The stored
                        // intents are reported and their stored status is mapped again below.
                        var skipIntentConfirmationResults = paymentTransaction?.PaymentStatus == PaymentStatus.Paid;

                        // Without a saved payment method nothing is written back: the result with
                        // the public key is discarded and PaymentStatus stays as it was.
                        if (paymentMethod?.Id > 0)
                        {
                            var stripeSettings = paymentMethod.MethodSettingJson.JsonDeserialize<StripePaymentMethodSetting>();
                            if (!skipIntentConfirmationResults)
                            {
                                // The setup intent is fetched again from Stripe. A failed fetch, a
                                // setup intent with no customer, or no setup intent at all sets
                                // skipConfirmFlag, whose only effect is StripeRequiresAction
                                // below.
                                if (stripeSettings?.SetupIntent?.Id.IsNotNullOrEmpty() == true)
                                {
                                    try
                                    {
                                        stripeSettings.SetupIntent = await StripeManager.GetSetupIntentAsync(stripeConfig, stripeSettings.SetupIntent.Id);
                                    }
                                    catch(Exception e)
                                    {
                                        OeCore.LogError(e.Message, e);
                                        skipConfirmFlag = true;
                                    }

                                    if (stripeSettings.SetupIntent?.CustomerId.IsNotNullOrEmpty()!=true)
                                    {
                                        skipConfirmFlag = true;
                                    }
                                }
                                else
                                {
                                    skipConfirmFlag = true;
                                }
                            }
                            
                            // The refreshed settings go onto the method object here; they are
                            // saved only further down.
                            paymentMethod.MethodSettingJson = stripeSettings?.JsonSerialize();
                            paymentTransactionResult.SetupIntentId = stripeSettings?.SetupIntent?.Id;
                            paymentTransactionResult.StripeSetupIntentClientSecret = stripeSettings?.SetupIntent?.ClientSecret;
                            
                            
                            
                            // A stored payment intent is refreshed unless the transaction is Paid.
                            // A new intent is created when the transaction is Pending and either
                            // the refreshed intent has no customer or no intent exists.
                            if (!skipIntentConfirmationResults &&
                                stripeSettings?.PaymentIntent?.Id.IsNotNullOrEmpty() == true)
                            {
                                // Unlike the setup-intent fetch, a failure here is not caught and
                                // leaves the method.
                                stripeSettings.PaymentIntent = await StripeManager.GetPaymentIntentAsync(stripeConfig, stripeSettings.PaymentIntent.Id);
                                if (stripeSettings.PaymentIntent?.CustomerId.IsNotNullOrEmpty()!=true && paymentTransaction?.PaymentStatus == PaymentStatus.Pending)
                                {
                                    paymentIntentCreateFlag = true;
                                }
                            }
                            else
                            {
                                if (paymentTransaction?.PaymentStatus == PaymentStatus.Pending)
                                {
                                    paymentIntentCreateFlag = true;
                                }
                            }

                            if (paymentIntentCreateFlag)
                            {
                                // The new intent replaces the stored one and is built for the
                                // transaction's amount and currency.
                                stripeSettings.PaymentIntent = await StripeManager
                                    .CreatePaymentIntentAsync(stripeConfig, stripeSettings, paymentTransaction.Amount,
                                        paymentTransaction.CurrencyThreeLetterCode,
                                        true);
                            }
                            
                            // Tells the client it still has steps to complete. It is only ever set
                            // true here, so a true value from an earlier call is kept.
                            if (paymentIntentCreateFlag || skipConfirmFlag 
                                || paymentTransaction?.PaymentStatus == PaymentStatus.Pending)                                
                            {
                                paymentTransactionResult.StripeRequiresAction = true;
                            }

                            // These are read after any new intent was created, so the client gets
                            // the current secrets.
                            paymentTransactionResult.StripePaymentIntentClientSecret = stripeSettings?.PaymentIntent?.ClientSecret;
                            paymentTransactionResult.PaymentIntentId = stripeSettings?.PaymentIntent?.Id;
                            paymentTransactionResult.StripeSetupIntentClientSecret
                                = stripeSettings?.SetupIntent?.ClientSecret;
                            paymentTransactionResult.SetupIntentId = stripeSettings?.SetupIntent?.Id;
                            
                            paymentTransactionResult.JsonResult =
                                stripeSettings?.PaymentIntent?.JsonSerialize();
                            // The result is saved before the status mapping below, and the mapping
                            // does not change it.
                            paymentTransaction.JsonTransactionResult = paymentTransactionResult.JsonSerialize();
                            // The method is saved only when at least one intent id exists.
                            if (stripeSettings?.PaymentIntent?.Id.IsNotNullOrEmpty() == true
                                || stripeSettings?.SetupIntent?.Id.IsNotNullOrEmpty() == true)
                            {
                                paymentMethod.MethodSettingJson = stripeSettings.JsonSerialize();
                                await PaymentMethodManager.UpdatePaymentMethodAsync(paymentMethod);
                            }

                            // AmountReceived is in minor units and is compared with Amount × 100
                            // rounded. With Amount 19.99 the target is 1999: receiving 1999 gives
                            // Paid, 1000 gives PartiallyCaptured, and 2500 throws. A succeeded
                            // intent with nothing received gives Authorised.
                            if (stripeSettings.PaymentIntent?.Status == "succeeded")
                            {
                                if (stripeSettings.PaymentIntent?.AmountReceived > 0)
                                {
                                    if (stripeSettings.PaymentIntent?.AmountReceived is long stripeRec &&
                                        stripeRec == Math.Round(paymentTransaction.Amount * 100))
                                        paymentTransaction.PaymentStatus = PaymentStatus.Paid;
                                    else if (stripeSettings.PaymentIntent?.AmountReceived is long stripeRecPartially &&
                                             stripeRecPartially < Math.Round(paymentTransaction.Amount * 100))
                                        paymentTransaction.PaymentStatus = PaymentStatus.PartiallyCaptured;
                                    else
                                        throw new TorroZoException("Unexpected - Stripe charge attempted more than what was requested.");
                                }
                                else
                                    paymentTransaction.PaymentStatus = PaymentStatus.Authorised;
                            }
                            else
                            {
                                // Any status other than "succeeded" gives Pending, even for a
                                // transaction that was Paid on entry.
                                paymentTransaction.PaymentStatus = PaymentStatus.Pending;
                            }
                            

                        }
                    }

                    break;
                // These types need no gateway step; the transaction returns unchanged.
                case PaymentSolutionType.OnAccount:
                case PaymentSolutionType.Deposit:
                case PaymentSolutionType.Others:
                    break;

                // Reads the cash record stored in the result JSON. Net cash is CashReceipt minus
                // Change. Example with Amount 20: receivable 20, receipt 50, change 30 gives net
                // 20, so Paid; receipt 15 with change 0 gives net 15 < 20, so PartiallyCaptured. A
                // non-positive receipt, or net cash above a non-zero amount without a match,
                // changes nothing.
                case PaymentSolutionType.Cash:
                case PaymentSolutionType.Offline:
                    var paymentCashData =
                        paymentTransaction?.JsonTransactionResult.JsonDeserialize<PaymentCashData>();
                    if (paymentCashData is not null)
                    {
                        // Both else-if branches belong to the inner if, so every rule here applies
                        // only when some cash was received.
                        if (paymentCashData.CashReceipt > 0)
                            if (paymentCashData?.TotalReceivable == (paymentCashData?.CashReceipt - paymentCashData?.Change)
                                && paymentCashData.TotalReceivable == paymentTransaction?.Amount)
                                paymentTransaction.PaymentStatus = PaymentStatus.Paid;
                            else if ((paymentCashData?.CashReceipt - paymentCashData?.Change) < paymentTransaction?.Amount)
                                paymentTransaction.PaymentStatus = PaymentStatus.PartiallyCaptured;
                            else if (paymentTransaction?.Amount == 0)
                                paymentTransaction.PaymentStatus = PaymentStatus.Paid; //cash change is usually argument for amount 0 but still cash was received in the transaction
                    }

                    break;
            }

        return paymentTransaction;
    }

    /// <summary>
    /// For Stripe, returns what StripeManager's setup-intent call returns. For on-account
    /// solutions, returns the card data unchanged. For any other type, or a missing or unsaved
    /// solution, returns null. Callers must cast the object result.
    /// </summary>
    public static async Task<object> CreatePaymentCardDataAsync(PaymentSolution paymentSolution,
        PaymentCardData cardData,
        Customer customer)
    {
        if (paymentSolution?.Id > 0)
        {
            switch (paymentSolution.SolutionType)
            {
                case PaymentSolutionType.Stripe:
                    // The settings JSON is deserialised on every call and handed over as is, even
                    // when it yields no config.
                    return await StripeManager.CreateSetupIntendAsync(
                        paymentSolution.SolutionSettingJson.JsonDeserialize<StripeConfigData>(), cardData, customer);
                case PaymentSolutionType.OnAccount:
                    return cardData;
            }
        }

        return null;
    }
}
