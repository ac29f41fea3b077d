namespace TorroZo.Common.Marketing;

/// <summary>What an enrolment changed: the ids not found are listed, and nothing changes when any
/// is missing and the call asked to skip on failure.</summary>
public class CampaignAssociationResult
{
    public bool Succeeded { get; set; }
    public int AffectedCount { get; set; }
    public List<long> FailedIds { get; set; } = new();
}
