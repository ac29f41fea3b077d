using Newtonsoft.Json;

namespace TorroZo.Common.Entities;

public class EntityField : BaseEntity
{
    public long AccountId { get; set; }
    public int GroupPolicyId { get; set; }
    public EntityType EntityType { get; set; }
    public EntityType GroupEntityType { get; set; }
    /// <summary>The record the field belongs to (a product, a site...).</summary>
    public long EntityId { get; set; }
    /// <summary>The same record as <see cref="EntityId"/>, under the name the field definitions use.</summary>
    [JsonIgnore] public long GroupEntityId { get => EntityId; set => EntityId = value; }
    public long FieldGroupId { get; set; }
    public EntityFieldType FieldType { get; set; }
    public long FieldTypeEntitySubTypeId { get; set; }
    public CustomEntityType CustomEntityType { get; set; }
    public long CustomEntitySubTypeId { get; set; }
    public long EntityIdReference { get; set; }
    public string Name { get; set; }
    public string Alias { get; set; }
    public string SystemName { get; set; }
    public bool SystemReserved { get; set; }
    public bool IsMandatory { get; set; }
    public long ClonedFromFieldId { get; set; }
}
