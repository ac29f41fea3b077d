// Replacement of CloudFlare.Client (not served by the registry): the models DomainNameManager uses.
namespace CloudFlare.Client.Enumerators
{
    /// <summary>
    /// Only Txt is defined here; the library's enum also has A, AAAA, CNAME, MX and other record
    /// types.
    /// </summary>
    public enum DnsRecordType { Txt }
}

namespace CloudFlare.Client.Api.Result
{
    public class CloudFlareResult<T>
    {
        public bool Success { get; set; }
        public T Result { get; set; }
    }
}

namespace CloudFlare.Client.Api.Zones
{
    public class Zone
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public IReadOnlyList<string> NameServers { get; set; }
    }

    public class NewZone
    {
        public string Name { get; set; }
    }

    public class ZoneFilter
    {
        public string Name { get; set; }
    }
}

namespace CloudFlare.Client.Api.Zones.DnsRecord
{
    using CloudFlare.Client.Enumerators;

    public class DnsRecord
    {
        public string Id { get; set; }
        public string ZoneId { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public DnsRecordType Type { get; set; }
        public bool Proxied { get; set; }
        public int? Ttl { get; set; }
    }

    public class DnsRecordFilter
    {
        public string Name { get; set; }
        public DnsRecordType? Type { get; set; }
    }

    public class NewDnsRecord
    {
        public string Name { get; set; }
        public DnsRecordType Type { get; set; }
        public string Content { get; set; }
        public bool? Proxied { get; set; }
        public int? Ttl { get; set; }
    }

    public class ModifiedDnsRecord : NewDnsRecord;
}
