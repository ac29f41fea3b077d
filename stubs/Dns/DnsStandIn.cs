// Plain stand-in for a DNS server, on ARSoft.Tools.Net's DnsServer at a free UDP port of 127.0.0.1: it answers
// each question with the records of that name and type that a test has put in Records (in memory).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using ARSoft.Tools.Net.Dns;

namespace TorroZo.Stubs.Dns;

public static class DnsStandIn
{
    public static readonly ConcurrentBag<DnsRecordBase> Records = new();

    /// <summary>Starts the server; its address ("127.0.0.1:port").</summary>
    public static string Start()
    {
        int port;
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        var server = new DnsServer(new UdpServerTransport(new IPEndPoint(IPAddress.Loopback, port), 5000));
        server.QueryReceived += (_, e) =>
        {
            var query = (DnsMessage)e.Query;
            var response = query.CreateResponseInstance();
            foreach (var question in query.Questions)
                response.AnswerRecords.AddRange(Records.Where(r => r.Name.Equals(question.Name) && r.RecordType == question.RecordType));
            e.Response = response;
            return Task.CompletedTask;
        };
        server.Start();
        return $"127.0.0.1:{port}";
    }
}
