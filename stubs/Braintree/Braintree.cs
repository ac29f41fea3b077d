// Replacement of the Braintree SDK: only the members src/ uses. Instead of calling Braintree the
// gateway decides each sale itself (plain stand-in): a sale is declined unless a test approves its
// payment method nonce first (as a card that the processor accepts).
using System.Text;
using Newtonsoft.Json;

namespace Braintree;

public class Environment
{
    public static readonly Environment PRODUCTION = new("production");
    public static readonly Environment SANDBOX = new("sandbox");
    private Environment(string name) => EnvironmentName = name;
    public string EnvironmentName { get; }
}

public class TransactionStatus
{
    public static readonly TransactionStatus AUTHORIZED = new("authorized");
    public static readonly TransactionStatus SUBMITTED_FOR_SETTLEMENT = new("submitted_for_settlement");
    public static readonly TransactionStatus SETTLING = new("settling");
    public static readonly TransactionStatus SETTLED = new("settled");
    private TransactionStatus(string value) => Value = value;
    public string Value { get; }
    public override string ToString() => Value;
}

public class TransactionOptionsRequest
{
    public bool? SubmitForSettlement { get; set; }
}

public class TransactionRequest
{
    public decimal Amount { get; set; }
    public string PaymentMethodNonce { get; set; }
    public string DeviceData { get; set; }
    public TransactionOptionsRequest Options { get; set; }
}

public class Transaction
{
    public string Id { get; set; }
    public decimal Amount { get; set; }
    public TransactionStatus Status { get; set; }
}

public class Result<T>(T target, string message)
{
    public T Target { get; } = target;
    public string Message { get; } = message;
    public bool IsSuccess() => Message == null;
}

public class AuthenticationException() : Exception("Braintree credentials are missing.");

public class BraintreeGateway
{
    /// <summary>
    /// Approved nonces are static, shared by all gateway instances and kept for the life of the
    /// process, so an approval made in one test still holds in later ones.
    /// </summary>
    private static readonly HashSet<string> ApprovedNonces = new();

    public Environment Environment { get; set; }
    public string MerchantId { get; set; }
    public string PublicKey { get; set; }
    public string PrivateKey { get; set; }
    public TransactionGateway Transaction => new(this);
    public ClientTokenGateway ClientToken => new(this);

    /// <summary>Stand-in control: sales paid with this nonce are accepted by the processor.</summary>
    public static void ApproveNonce(string nonce)
    {
        lock (ApprovedNonces) ApprovedNonces.Add(nonce);
    }

    /// <summary>
    /// Only empty credentials raise AuthenticationException here, and before any call. Braintree
    /// raises it when its server rejects the keys, so any non-empty values pass in this stub.
    /// </summary>
    internal void CheckCredentials()
    {
        if (string.IsNullOrEmpty(MerchantId) || string.IsNullOrEmpty(PublicKey) || string.IsNullOrEmpty(PrivateKey))
            throw new AuthenticationException();
    }

    internal Result<Transaction> Sale(TransactionRequest request)
    {
        CheckCredentials();
        lock (ApprovedNonces)
            if (request.PaymentMethodNonce == null || !ApprovedNonces.Contains(request.PaymentMethodNonce))
                return new Result<Transaction>(null, "Do Not Honor");
        return new Result<Transaction>(new Transaction
        {
            Id = Guid.NewGuid().ToString("N")[..8], Amount = request.Amount,
            Status = request.Options?.SubmitForSettlement == true ? TransactionStatus.SUBMITTED_FOR_SETTLEMENT : TransactionStatus.AUTHORIZED
        }, null);
    }
}

public class TransactionGateway(BraintreeGateway gateway)
{
    public Task<Result<Transaction>> SaleAsync(TransactionRequest request) => Task.Run(() => gateway.Sale(request));
}

public class ClientTokenGateway(BraintreeGateway gateway)
{
    /// <summary>
    /// The token is built locally as base64 JSON with a random fingerprint, unlike Braintree, which
    /// issues client tokens from its server.
    /// </summary>
    public Task<string> GenerateAsync() => Task.Run(() =>
    {
        gateway.CheckCredentials();
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
        {
            version = 2, merchantId = gateway.MerchantId, environment = gateway.Environment?.EnvironmentName,
            authorizationFingerprint = Guid.NewGuid().ToString("N")
        })));
    });
}
