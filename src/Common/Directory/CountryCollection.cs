/*
 * Typed collection of countries over the shared entity collection base.
 */
namespace TorroZo.Common.Directory;

public class CountryCollection : BaseEntityCollection<Country>;
