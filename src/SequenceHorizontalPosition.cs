/// <summary>
/// Horizontal placement of a sequence, either Left or Right.
/// </summary>
public enum SequenceHorizontalPosition
{
    Left,
    Right
}
