// Replacement of CloudFlare.Client (not served by the registry): instead of calling the Cloudflare
// API it keeps each account's zones (with the name servers it assigns) and DNS records in memory.
// Record names are stored as full names: a name not ending in the zone's is taken as relative to it.
using CloudFlare.Client.Api.Result;
using CloudFlare.Client.Api.Zones;
using CloudFlare.Client.Api.Zones.DnsRecord;

namespace CloudFlare.Client;

public class CloudFlareClient : IDisposable
{
    /// <summary>
    /// Zones and records are kept per email and key pair in a static dictionary. Every client built
    /// with the same credentials therefore sees the same data for the life of the process, while
    /// Cloudflare keeps them on its servers.
    /// </summary>
    private static readonly Dictionary<string, (List<Zone> Zones, List<DnsRecord> Records)> Accounts = new();

    public CloudFlareClient(string emailAddress, string globalApiKey)
    {
        lock (Accounts)
        {
            var key = $"{emailAddress}\n{globalApiKey}";
            if (!Accounts.TryGetValue(key, out var account)) Accounts[key] = account = (new(), new());
            Zones = new ZonesApi(account.Zones, account.Records);
        }
    }

    public ZonesApi Zones { get; }

    public void Dispose() { }

    private static CloudFlareResult<T> Ok<T>(T result) => new() { Success = true, Result = result };

    public class ZonesApi(List<Zone> zones, List<DnsRecord> records)
    {
        public DnsRecordsApi DnsRecords { get; } = new(zones, records);

        public Task<CloudFlareResult<IReadOnlyList<Zone>>> GetAsync(ZoneFilter filter = null, CancellationToken ct = default)
        {
            lock (zones)
                return Task.FromResult(Ok<IReadOnlyList<Zone>>(zones.Where(z => filter?.Name == null || z.Name.Equals(filter.Name, StringComparison.OrdinalIgnoreCase))
                    .Select(z => new Zone { Id = z.Id, Name = z.Name, NameServers = z.NameServers }).ToList()));
        }

        public Task<CloudFlareResult<Zone>> AddAsync(NewZone newZone, CancellationToken ct = default)
        {
            lock (zones)
            {
                if (zones.Any(z => z.Name.Equals(newZone.Name, StringComparison.OrdinalIgnoreCase)))
                    return Task.FromResult(new CloudFlareResult<Zone>());
                var zone = new Zone
                    { Id = Guid.NewGuid().ToString("N"), Name = newZone.Name.ToLowerInvariant(), NameServers = ["ns1.cloudflare.example", "ns2.cloudflare.example"] };
                zones.Add(zone);
                return Task.FromResult(Ok(zone));
            }
        }
    }

    public class DnsRecordsApi(List<Zone> zones, List<DnsRecord> records)
    {
        private string FullName(Zone zone, string name)
        {
            name = (name ?? "").TrimEnd('.').ToLowerInvariant();
            return name.Length == 0 || name == "@" ? zone.Name : name.EndsWith(zone.Name) ? name : $"{name}.{zone.Name}";
        }

        private static DnsRecord Copy(DnsRecord r) => new()
            { Id = r.Id, ZoneId = r.ZoneId, Name = r.Name, Content = r.Content, Type = r.Type, Proxied = r.Proxied, Ttl = r.Ttl };

        public Task<CloudFlareResult<IReadOnlyList<DnsRecord>>> GetAsync(string zoneId, DnsRecordFilter filter = null, CancellationToken ct = default)
        {
            lock (zones)
            {
                var zone = zones.FirstOrDefault(z => z.Id == zoneId);
                if (zone == null) return Task.FromResult(new CloudFlareResult<IReadOnlyList<DnsRecord>>());
                return Task.FromResult(Ok<IReadOnlyList<DnsRecord>>(records.Where(r => r.ZoneId == zoneId &&
                    (filter?.Name == null || r.Name == FullName(zone, filter.Name)) && (filter?.Type == null || r.Type == filter.Type)).Select(Copy).ToList()));
            }
        }

        public Task<CloudFlareResult<DnsRecord>> AddAsync(string zoneId, NewDnsRecord record, CancellationToken ct = default)
        {
            lock (zones)
            {
                var zone = zones.FirstOrDefault(z => z.Id == zoneId);
                if (zone == null) return Task.FromResult(new CloudFlareResult<DnsRecord>());
                var added = new DnsRecord
                {
                    Id = Guid.NewGuid().ToString("N"), ZoneId = zoneId, Name = FullName(zone, record.Name),
                    Type = record.Type, Content = record.Content, Proxied = record.Proxied ?? false, Ttl = record.Ttl ?? 1
                };
                records.Add(added);
                return Task.FromResult(Ok(Copy(added)));
            }
        }

        public Task<CloudFlareResult<DnsRecord>> UpdateAsync(string zoneId, string identifier, ModifiedDnsRecord record, CancellationToken ct = default)
        {
            lock (zones)
            {
                var zone = zones.FirstOrDefault(z => z.Id == zoneId);
                var existing = records.FirstOrDefault(r => r.ZoneId == zoneId && r.Id == identifier);
                if (zone == null || existing == null) return Task.FromResult(new CloudFlareResult<DnsRecord>());
                existing.Name = FullName(zone, record.Name);
                existing.Type = record.Type;
                existing.Content = record.Content;
                existing.Proxied = record.Proxied ?? existing.Proxied;
                existing.Ttl = record.Ttl ?? existing.Ttl;
                return Task.FromResult(Ok(Copy(existing)));
            }
        }
    }
}
