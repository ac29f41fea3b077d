// Replacement of the SelsaBex.DefaultNames package (not served by any registry): the default names
// that the managers seed.
namespace SelsaBex.DefaultNames.Campaigns;

public static class CampaignTypes
{
    public static readonly string[] DefaultCampaignTypes =
        ["Advertisement", "Email", "Event", "Social Media", "Webinar", "Referral Program"];
}
