/*
 * Typed collection of address locations over the shared collection base.
 */
namespace TorroZo.Common.Addresses;

public class AddressLocationCollection : BaseEntityCollection<AddressLocation>;
