/// <summary>
/// Holds one match's setup as plain fields: the game id, the opponent's id, name, avatar and level,
/// and the firstPlayer and bot flags.
/// </summary>
public class GameData
{
    public int gameId;
    public string opponentId;
    public string opponentName;
    public int opponentAvatar;
    public int opponentLevel;
    public bool firstPlayer;
    public bool bot;

    public GameData(int gameId, string opponentId, string opponentName, int opponentAvatar, int opponentLevel, bool firstPlayer, bool bot)
    {
        this.gameId = gameId;
        this.opponentId = opponentId;
        this.opponentName = opponentName;
        this.opponentAvatar = opponentAvatar;
        this.opponentLevel = opponentLevel;
        this.firstPlayer = firstPlayer;
        this.bot = bot;
    }
}
