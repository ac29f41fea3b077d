/*
 * Holds a template listing's filters and paging as plain settable properties, with no logic of its
 * own.
 */
namespace TorroZo.Common.Messaging;

/// <summary>Filters of a template listing; 0 or null = any.</summary>
public class TorroZoMessageTemplateQuery
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public TorroZoMessageType? MessageType { get; set; }
    public string Keywords { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
