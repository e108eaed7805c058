namespace Dorvorio.Shared.Models.Generic.Currency
{
    /// <summary>
    /// ISO 4217 code of the currency a profile's values are given in; read from file text by name.
    /// </summary>
    public enum CurrencyCode
    {
        NOK,
        USD,
        EUR,
        GBP
    }
}
