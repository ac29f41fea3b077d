/*
 * Typed list of promotion codes, with no members of its own.
 */
namespace TorroZo.Common.Promotions;

public class PromotionCodeCollection : BaseEntityCollection<PromotionCode>;
