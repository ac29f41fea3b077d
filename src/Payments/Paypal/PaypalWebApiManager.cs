/*
 * Returns the first link whose Rel exactly equals "approval_url" (case-sensitive), or null when
 * none matches.
 */
using PayPal.v1.Payments;

namespace TorroZo.Core.Payments.Paypal;

public class PaypalWebApiManager
{
    public static LinkDescriptionObject? FindApprovalLink(List<LinkDescriptionObject> links)
    {
        foreach (var link in links)
        {
            if (link.Rel.Equals("approval_url"))
            {
                return link;
            }
        }
        return null;
    }
}
