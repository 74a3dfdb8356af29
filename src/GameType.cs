/// <summary>
/// The game modes; Classic is the only one.
/// </summary>
public enum GameType
{
    Classic
}
