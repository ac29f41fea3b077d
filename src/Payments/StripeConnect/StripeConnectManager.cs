/*
 * Creates Stripe Connect accounts through the Stripe.net AccountService from the platform's
 * account configuration, after checking that at least one owner is listed.
 */
using TorroZo.Common.Payments;
using TorroZo.Core.Communications;
using TorroZo.Core.Payments.Stripe;
using TorroZo.Data.Payments;
using Stripe;
using Account = Stripe.Account;
using PaymentMethod = Stripe.PaymentMethod;

namespace TorroZo.Core.Payments.StripeConnect;

public class StripeConnectManager
{
    [Obsolete]
    public static Task<Account> CreateStripeAccountAsync(OePayConfigData oePayConfigData, bool isManaged = true)
    {
        // A null config, a null owner list or an empty owner array returns a completed task
        // holding a null account, without calling Stripe.
        if (!(oePayConfigData?.Owners?.Length > 0)) return Task.FromResult<Account>(null);
        var createOptions = oePayConfigData?.ToStripeCreateAccountOptions();
        // isManaged true requests a custom account and false a standard one; Stripe creates the
        // account from the options built from the config.
        createOptions.Type = isManaged ? "custom" : "standard";
        return new AccountService().CreateAsync(createOptions);
    }

    [Obsolete]
    public static Task<Account> UpdateStripeAccountAsync(OePayConfigData oePayConfigData,
                                                         Account existingStripeAccount)
    {
        if (!(oePayConfigData?.Owners?.Length > 0)) return Task.FromResult<Account>(null);
        var service = new AccountService();
        return Task.FromResult<Account>(null);
    }
}
