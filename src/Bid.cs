/// <summary>
/// Holds one bid's terms as plain fields copied from the constructor: id, game and currency type,
/// entry and win amounts, bonus points and pointsToWin.
/// </summary>
public class Bid
{
    public int id;
    public GameType gameType;
    public CurrencyType currencyType;
    public int entry;
    public int win;
    public int bonusPoints;
    public int pointsToWin;

    public Bid(int id, GameType gameType, CurrencyType currencyType, int entry, int win, int bonusPoints, int pointsToWin)
    {
        this.id = id;
        this.gameType = gameType;
        this.currencyType = currencyType;
        this.entry = entry;
        this.win = win;
        this.bonusPoints = bonusPoints;
        this.pointsToWin = pointsToWin;
    }
}
