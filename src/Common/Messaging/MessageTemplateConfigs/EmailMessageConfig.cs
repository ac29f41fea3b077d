namespace TorroZo.Common.Messaging.MessageTemplateConfigs;

/// <summary>An e-mail template's JSON config: the customer groups whose customers also receive it.</summary>
public class EmailMessageConfig
{
    public long[] CustomerGroupIds { get; set; }
}
