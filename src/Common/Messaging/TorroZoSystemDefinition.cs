namespace TorroZo.Common.Messaging;

/// <summary>The variable names of the system entities a workflow's webhook may carry.</summary>
public static class TorroZoSystemDefinition
{
    public const string DATA_KEY_ORDER = "order";
    public const string DATA_KEY_PAYMENT = "payment";
    public const string DATA_KEY_SHIPPING_ADDRESS = "shipping_address";
    public const string DATA_KEY_BILLING_ADDRESS = "billing_address";
    public const string DATA_KEY_USER = "user";
    public const string DATA_KEY_USER_CUSTOMER = "user_customer";
    public const string DATA_KEY_CUSTOMER = "customer";
}
