/// <summary>
/// The kinds of currency; Chips is the only one.
/// </summary>
public enum CurrencyType
{
    Chips
}
