/*
 * Typed list of promotion criteria, with no members of its own.
 */
namespace TorroZo.Common.Promotions;

public class PromotionCriterionCollection : BaseEntityCollection<PromotionCriterion>;
