/*
 * A named system setting with a string value.
 */
namespace TorroZo.Common.Systems;

public class SystemSetting : BaseEntity
{
    public string Name { get; set; }
    public string Value { get; set; }
}
