/*
 * The tax rate an account applies to one tax category in one country, together with its collection
 * type.
 */
namespace TorroZo.Common.Taxes;

public class TaxRate : BaseEntity
{
    public long AccountId { get; set; }
    public long CountryId { get; set; }
    public long TaxCategoryId { get; set; }
    public decimal Rate { get; set; }
}

public class TaxRateCollection : BaseEntityCollection<TaxRate>
{
}
