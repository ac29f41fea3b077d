/*
 * Typed collection of domain names over the shared entity collection base.
 */
namespace TorroZo.Common.Domains;

public class DomainNameCollection : BaseEntityCollection<DomainName>;
