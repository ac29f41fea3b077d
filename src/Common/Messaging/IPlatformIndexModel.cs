namespace TorroZo.Common.Messaging;

/// <summary>A document of the platform's search index, kept under its search index id.</summary>
public interface IPlatformIndexModel
{
    string SearchIndexId { get; }
    DateTime UpdatedDateUtc { get; set; }
}
