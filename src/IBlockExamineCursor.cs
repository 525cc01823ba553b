/// <summary>
/// A component with this interface on a UI element keeps the examine cursor from showing while
/// the pointer is over that element.
/// </summary>
public interface IBlockExamineCursor
{
}
