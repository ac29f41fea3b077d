using TorroZo.Common.Entities;

namespace TorroZo.Common.Products;

/// <summary>An attribute value of a product as one of its variants uses it; the Id is the field value's.</summary>
public class ProductAttributeValue : EntityFieldValue;
