/*
 * Bundles what a storefront reads about one site: the site itself, its navigation items, shipping
 * methods, payment solutions, countries, languages and settings, stamped with the time the bundle
 * was built.
 */
using TorroZo.Common.Directory;
using TorroZo.Common.Entities;
using TorroZo.Common.Payments;
using TorroZo.Common.Shipping;

namespace TorroZo.Common.Sites;

/// <summary>What a storefront needs of its site, built in one piece.</summary>
public class OSiteCache : BaseEntity
{
    public long SiteId { get; set; }
    public OSite Site { get; set; }
    public OSiteNavigationItemCollection NavigationItems { get; set; }
    public ShippingMethodCollection ShippingMethods { get; set; }
    public PaymentSolutionCollection PaymentSolutions { get; set; }
    public CountryCollection Countries { get; set; }
    public LanguageCollection Languages { get; set; }
    /// <summary>
    /// An EntityFieldValueCollection, so the UserRegistrationType extension can read the site's
    /// registration setting from it.
    /// </summary>
    public EntityFieldValueCollection SiteSettings { get; set; }
    public DateTime BuiltOnUtc { get; set; }
}
