using DnsClient.Protocol;

namespace TorroZo.Common.Domains;

/// <summary>Expected records of the domain against those found.</summary>
public class DomainVerificationSummary
{
    public Dictionary<NsRecord, NsRecord> NsRecordMatches { get; set; }
    public Dictionary<DnsResourceRecord, DnsResourceRecord> DnsRecordMatches { get; set; }
}
