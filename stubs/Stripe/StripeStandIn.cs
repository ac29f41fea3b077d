// Plain stand-in for the Stripe API, for the real Stripe.net client: an HttpListener on 127.0.0.1
// (the StripeApiBase setting points the client here) that keeps the customers, setup intents,
// payment intents, charges and accounts it is sent, in Stripe's JSON shapes. Payments are unpaid
// (intents wait for a payment method, charges are declined) unless a test approves the customer.
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

namespace TorroZo.Stubs.Stripe;

public static class StripeStandIn
{
    private static readonly Dictionary<string, JObject> Objects = new();
    private static readonly HashSet<string> Approved = new();
    private static LoopbackServer _server;

    /// <summary>Listens at the url (another port when taken) once per process; returns where it listens.</summary>
    public static string Start(string url)
    {
        lock (Objects) return (_server ??= new LoopbackServer(url, Handle)).Url;
    }

    /// <summary>Lets the customer's payments succeed from now on.</summary>
    public static void Approve(string customerId)
    {
        lock (Objects) Approved.Add(customerId);
    }

    private static (int, string) Handle(HttpListenerRequest request, string body)
    {
        var path = request.Url!.AbsolutePath.Trim('/').Split('/');
        if (path.Length < 2 || path[0] != "v1") return Error(404, "invalid_request_error", "Unrecognized request URL.");
        lock (Objects)
        {
            if (request.HttpMethod == "GET" || path.Length == 3)
            {
                if (path.Length != 3 || !Objects.TryGetValue(path[2], out var found))
                    return Error(404, "invalid_request_error", "No such object.", "resource_missing");
                if (path.Length == 3 && request.HttpMethod == "POST") Merge(found, Form(body));
                return (200, Settle(found).ToString());
            }

            var form = Form(body);
            var (prefix, kind) = path[1] switch
            {
                "customers" => ("cus", "customer"), "setup_intents" => ("seti", "setup_intent"),
                "payment_intents" => ("pi", "payment_intent"), "charges" => ("ch", "charge"),
                "accounts" => ("acct", "account"), _ => (null, null)
            };
            if (kind == null) return Error(404, "invalid_request_error", "Unrecognized request URL.");
            var id = $"{prefix}_{Guid.NewGuid():N}";
            var obj = new JObject { ["id"] = id, ["object"] = kind, ["livemode"] = false,
                ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            Merge(obj, form);
            if (obj["amount"] != null) obj["amount"] = (long)obj["amount"];
            if (kind is "setup_intent" or "payment_intent") obj["client_secret"] = $"{id}_secret_{Guid.NewGuid():N}";
            if (kind == "charge")
            {
                if (!Approved.Contains((string)obj["customer"] ?? ""))
                    return Error(402, "card_error", "Your card was declined.", "card_declined");
                obj["captured"] = (string)obj["capture"] != "false";
                obj.Remove("capture");
                obj["paid"] = true;
                obj["status"] = "succeeded";
            }

            Objects[id] = obj;
            return (200, Settle(obj).ToString());
        }
    }

    /// <summary>An intent of an approved customer has succeeded; any other waits for a payment method.</summary>
    private static JObject Settle(JObject obj)
    {
        var kind = (string)obj["object"];
        if (kind is not ("setup_intent" or "payment_intent")) return obj;
        var approved = Approved.Contains((string)obj["customer"] ?? "");
        obj["status"] = approved ? "succeeded" : "requires_payment_method";
        if (kind == "payment_intent") obj["amount_received"] = approved ? obj["amount"] : 0;
        return obj;
    }

    private static void Merge(JObject target, JObject form)
    {
        foreach (var property in form.Properties()) target[property.Name] = property.Value;
    }

    /// <summary>Stripe's form encoding (a[b][0]=v) as JSON.</summary>
    private static JObject Form(string body)
    {
        var root = new JObject();
        var values = HttpUtility.ParseQueryString(body ?? "");
        foreach (string key in values.Keys)
        {
            if (key == null) continue;
            var names = key.Replace("]", "").Split('[');
            JContainer node = root;
            for (var i = 0; i < names.Length; i++)
            {
                var last = i == names.Length - 1;
                JToken next = last ? new JValue(values[key]) : int.TryParse(names[i + 1], out _) ? new JArray() : new JObject();
                if (node is JArray array)
                {
                    var index = int.Parse(names[i]);
                    while (array.Count <= index) array.Add(next.DeepClone());
                    if (last) array[index] = next;
                    node = last ? node : (JContainer)array[index];
                }
                else
                {
                    var obj = (JObject)node;
                    if (last || obj[names[i]] == null) obj[names[i]] = next;
                    node = last ? node : (JContainer)obj[names[i]];
                }
            }
        }

        return root;
    }

    private static (int, string) Error(int status, string type, string message, string code = null) =>
        (status, new JObject { ["error"] = new JObject { ["type"] = type, ["code"] = code, ["message"] = message } }.ToString());
}
