/*
 * Enumerates currency codes and the scale units that monetary amounts are expressed in.
 */
namespace Dorvorio.Shared.Models.Generic.Currency
{
    public enum CurrencyType
    {
        Nok,
        Mnok,
        Usd
    }

    public enum CurrencyUnit
    {
        Hundreds,
        Thousands,
        Millions,
        Billions
    }
}
