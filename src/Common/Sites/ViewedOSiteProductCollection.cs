namespace TorroZo.Common.Sites;

/// <summary>Products viewed, the latest first.</summary>
public class ViewedOSiteProductCollection : BaseEntityCollection<OSiteProduct>;
