// Plain stand-in for PayPal's v1 payments API, behind the PayPal.Core replacement: keeps the payments
// created in memory. A payment can be executed only after a test approves it for a payer (as the
// payer would on PayPal's page); otherwise execution is refused and the payment stays unpaid. A test
// may have PayPal deny the next payment it is sent.
using System.Globalization;
using System.Net;
using BraintreeHttp;
using Newtonsoft.Json;
using PayPal.Core;
using PayPal.v1.Payments;

namespace TorroZo.Stubs.PayPal;

public static class PayPalStandIn
{
    private static readonly Dictionary<string, Payment> Payments = new();
    private static readonly Dictionary<string, string> ApprovedPayers = new();
    private static bool _denyNext;

    /// <summary>PayPal denies the next payment it is sent, as its risk checks may.</summary>
    public static void DenyNextPayment()
    {
        lock (Payments) _denyNext = true;
    }

    /// <summary>The payer approves the payment, as on PayPal's approval page.</summary>
    public static void Approve(string paymentId, string payerId)
    {
        lock (Payments) ApprovedPayers[paymentId] = payerId;
    }

    public static HttpResponse Execute(PayPalEnvironment environment, HttpRequest request)
    {
        if (environment.ClientId is null or "" || environment.ClientSecret is null or "")
            throw new HttpException(HttpStatusCode.Unauthorized, "invalid_client");
        lock (Payments)
            switch (request)
            {
                case PaymentCreateRequest { Body: Payment payment }:
                    var amount = payment.Transactions?.FirstOrDefault()?.Amount;
                    var items = payment.Transactions?.SelectMany(t => t.ItemList?.Items ?? []).ToList() ?? [];
                    var d = amount?.Details;
                    if (payment.Intent is not ("sale" or "authorize") || amount?.Currency is null or "" || !Number(amount.Total) ||
                        new[] { d?.Subtotal, d?.Tax, d?.Shipping, d?.ShippingDiscount, d?.HandlingFee }.Any(v => v != null && !Number(v)) ||
                        items.Any(i => !Number(i.Price) || i.Tax != null && !Number(i.Tax) || !int.TryParse(i.Quantity, NumberStyles.None, CultureInfo.InvariantCulture, out _)))
                        throw new HttpException(HttpStatusCode.BadRequest, "VALIDATION_ERROR");
                    var created = Copy(payment);
                    created.Id = $"PAYID-{Guid.NewGuid():N}".ToUpperInvariant();
                    created.State = _denyNext ? "denied" : "created";
                    _denyNext = false;
                    var token = $"EC-{Guid.NewGuid():N}"[..20].ToUpperInvariant();
                    created.Links =
                    [
                        new() { Rel = "self", Method = "GET", Href = $"{environment.BaseUrl}/v1/payments/payment/{created.Id}" },
                        new() { Rel = "approval_url", Method = "REDIRECT", Href = $"{environment.WebUrl}/cgi-bin/webscr?cmd=_express-checkout&token={token}" },
                        new() { Rel = "execute", Method = "POST", Href = $"{environment.BaseUrl}/v1/payments/payment/{created.Id}/execute" }
                    ];
                    Payments[created.Id] = created;
                    return new HttpResponse(HttpStatusCode.Created, Copy(created));
                case PaymentExecuteRequest { Body: PaymentExecution execution } execute:
                    if (!Payments.TryGetValue(execute.PaymentId, out var stored))
                        throw new HttpException(HttpStatusCode.NotFound, "INVALID_RESOURCE_ID");
                    if (!ApprovedPayers.TryGetValue(stored.Id, out var payer) || payer != execution.PayerId)
                        throw new HttpException(HttpStatusCode.BadRequest, "PAYMENT_NOT_APPROVED_FOR_EXECUTION");
                    stored.State = "approved";
                    return new HttpResponse(HttpStatusCode.OK, Copy(stored));
                default:
                    throw new HttpException(HttpStatusCode.BadRequest, "MALFORMED_REQUEST");
            }
    }

    /// <summary>PayPal's amount format: digits with an optional sign and decimal point, no group separators.</summary>
    private static bool Number(string value) =>
        decimal.TryParse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _);

    private static Payment Copy(Payment payment) =>
        JsonConvert.DeserializeObject<Payment>(JsonConvert.SerializeObject(payment));
}
