/// <summary>
/// Three event kinds, Win2, Win3 and WinGold, for multipass events.
/// </summary>
public enum MultipassEventType
{
    Win2,
    Win3,
    WinGold
}
