/*
 * Typed collection of Address records over the shared entity collection base.
 */
namespace TorroZo.Common.Addresses;

public class AddressCollection : BaseEntityCollection<Address>;
