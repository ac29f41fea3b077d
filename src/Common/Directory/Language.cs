/*
 * A language with its name and culture string.
 */
namespace TorroZo.Common.Directory;

public class Language : BaseEntity
{
    public string Name { get; set; }
    public string Culture { get; set; }
}
