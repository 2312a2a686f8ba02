/// <summary>
/// Marker interface with no members, for items that can be dragged.
/// </summary>
public interface IDraggedItem
{
}
