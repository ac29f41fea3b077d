/*
 * Kinds of account; Undefined is the default value zero.
 */
namespace TorroZo.Common.Accounts;

public enum TorroZoAccountType
{
    Undefined,
    Business,
    Individual,
    Partner
}
