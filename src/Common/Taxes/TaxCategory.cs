/*
 * A named tax category of an account that can sit under a parent category, together with its
 * collection type.
 */
namespace TorroZo.Common.Taxes;

public class TaxCategory : BaseEntity
{
    public long AccountId { get; set; }
    public long ParentCategoryId { get; set; }
    public string Name { get; set; }
}

public class TaxCategoryCollection : BaseEntityCollection<TaxCategory>
{
}
