namespace TorroZo.Common.Workflows;

/// <summary>A workflow design; its target entity, custom entity, site and sales channel (0 or empty = any) scope its transitions.</summary>
public class WorkflowDefinition : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    public bool IsSystemDefined { get; set; }
    public string TargetSystemEntityFullClassName { get; set; }
    public long TargetCustomEntityId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
}
