/// <summary>
/// Reads a player's name and level from server JSON.
/// </summary>
public class PlayerInfo
{
    public string name;
    public int level;

    public PlayerInfo(JSONObject data)
    {
        name = data["name"].str;
        level = data["level"].n;
    }
}
