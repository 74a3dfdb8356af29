/// <summary>
/// An empty class: it holds no data and has no members.
/// </summary>
public class Card
{
}
