/*
 * Typed list of promotions, with no members of its own.
 */
namespace TorroZo.Common.Promotions;

public class PromotionCollection : BaseEntityCollection<Promotion>;
