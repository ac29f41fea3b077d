// Plain stand-in for Twilio's Messages API, for the real Twilio package: an HttpListener on 127.0.0.1
// (the TwilioApiBase setting points the client here) that keeps each text an account sends and
// answers the message resource in Twilio's JSON, or Twilio's error when the request lacks a part.
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace TorroZo.Stubs.Twilio;

public static class TwilioStandIn
{
    private static readonly List<JObject> Messages = new();
    private static LoopbackServer _server;

    /// <summary>Listens at the url (another port when taken) once per process; returns where it listens.</summary>
    public static string Start(string url)
    {
        lock (Messages) return (_server ??= new LoopbackServer(url, Handle)).Url;
    }

    /// <summary>The bodies of the texts sent to the number, oldest first.</summary>
    public static List<string> TextsTo(string number)
    {
        lock (Messages) return Messages.Where(m => (string)m["to"] == number).Select(m => (string)m["body"]).ToList();
    }

    // POST /2010-04-01/Accounts/{AccountSid}/Messages.json, form To, From, Body, by the account's credentials.
    private static (int, string) Handle(HttpListenerRequest request, string body)
    {
        var path = request.Url!.AbsolutePath.Trim('/').Split('/');
        if (request.HttpMethod != "POST" || path is not ["2010-04-01", "Accounts", var account, "Messages.json"])
            return Error(404, 20404, "The requested resource was not found");
        var credentials = request.Headers["Authorization"]?.Split(' ') is ["Basic", var encoded]
            ? Encoding.UTF8.GetString(Convert.FromBase64String(encoded)) : "";
        if (!credentials.StartsWith(account + ":")) return Error(401, 20003, "Authenticate");
        var form = HttpUtility.ParseQueryString(body);
        if (string.IsNullOrEmpty(form["To"])) return Error(400, 21604, "A 'To' phone number is required.");
        if (string.IsNullOrEmpty(form["Body"])) return Error(400, 21602, "Message body is required.");
        var message = new JObject
        {
            ["sid"] = $"SM{Guid.NewGuid():N}", ["account_sid"] = account, ["to"] = form["To"], ["from"] = form["From"],
            ["body"] = form["Body"], ["status"] = "queued", ["direction"] = "outbound-api"
        };
        lock (Messages) Messages.Add(message);
        return (201, message.ToString());
    }

    private static (int, string) Error(int status, int code, string message) =>
        (status, new JObject { ["code"] = code, ["message"] = message, ["status"] = status }.ToString());
}
