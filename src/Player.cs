/// <summary>
/// Holds one player's score; GetScore returns that same field.
/// </summary>
public class Player
{
    public int score;

    public int GetScore()
    {
        return score;
    }
}
