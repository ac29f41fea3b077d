/*
 * One stored value of a custom field on an entity record, kept as JSON text and read back as a
 * requested type.
 */
using Newtonsoft.Json;

namespace TorroZo.Common.Entities;

public class EntityFieldValue : BaseEntity
{
    public long AccountId { get; set; }
    public EntityType EntityType { get; set; }
    public long EntityId { get; set; }
    public long EntityFieldId { get; set; }
    public string EntityFieldAlias { get; set; }
    public long EntityFieldGroupId { get; set; }
    public CustomEntityType CustomEntityType { get; set; }
    public long CustomEntityId { get; set; }
    public bool IsFieldDefinitionValue { get; set; }
    public long ProductVariantId { get; set; }
    public string Name { get; set; }
    /// <summary>The value as JSON text.</summary>
    public string Value { get; set; }
    public long ClonedFromValueId { get; set; }

    /// <summary>
    /// A null Value gives default. For string, text not starting with a quote is returned raw, so
    /// abc stays abc; otherwise it is JSON-parsed, so "abc" in quotes gives abc.
    /// </summary>
    public T GetValue<T>() =>
        Value == null ? default : typeof(T) == typeof(string) && !Value.StartsWith('"') ? (T)(object)Value : JsonConvert.DeserializeObject<T>(Value);

    /// <summary>
    /// Uses Name when it is set, else the value read as a string.
    /// </summary>
    public string GetDisplayName() => Name.IsNotNullOrEmpty() ? Name : GetValue<string>();
}
