/// <summary>
/// Sorting choice: None, or sorting by Values or by Colors.
/// </summary>
public enum SortingMethod
{
    None,
    Values,
    Colors
}
