/*
 * A collection of sales orders; it adds no members to its base.
 */
namespace TorroZo.Common.Sales;

public class SalesOrderCollection : BaseEntityCollection<SalesOrder>
{
}
