/// <summary>
/// Vertical placement of a sequence, either Up or Down.
/// </summary>
public enum SequnceVerticalPosition
{
    Up,
    Down
}
