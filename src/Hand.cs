/// <summary>
/// One side of a match; each Hand makes its own Player.
/// </summary>
public class Hand
{
    public Player playerOfThisHand = new Player();
}
