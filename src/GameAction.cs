/// <summary>
/// In-game actions, sent to and read from the server by name.
/// </summary>
public enum GameAction
{
    ShowEmoticon,
    ReportRoundWinner
}
