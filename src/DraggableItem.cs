/// <summary>
/// A GUI element the player can pick up and drop elsewhere; the GUI service holds the one being
/// dragged.
/// </summary>
public class DraggableItem : GuiBehaviour
{
}
