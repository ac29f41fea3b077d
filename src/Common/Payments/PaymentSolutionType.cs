namespace TorroZo.Common.Payments;

public enum PaymentSolutionType
{
    Others,
    PayPal,
    // A PayPal web API solution is the PayPal solution: saved under one name, run under the other.
    PaypalWebApi = PayPal,
    Worldpay,
    GlobalPayments,
    Braintree,
    Stripe,
    StripeConnect,
    StripeCheckoutSessions,
    StripeFundsIssue,
    StripeTerminal,
    StripePaymentIntents,
    OnAccount,
    Deposit,
    Cash,
    Offline
}
