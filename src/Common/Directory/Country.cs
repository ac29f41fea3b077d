/*
 * A country with its name and ISO two-letter and numeric codes.
 */
namespace TorroZo.Common.Directory;

public class Country : BaseEntity
{
    public string Name { get; set; }
    public string TwoLetterIsoCode { get; set; }
    public string NumericIsoCode { get; set; }
}
