/// <summary>
/// The numbers that the server sends.
/// </summary>
public enum NoteType
{
    SeasonReward,
    SeasonReset,
    Penalty,
    FreeChips
}
