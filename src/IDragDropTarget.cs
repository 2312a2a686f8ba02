/// <summary>
/// A drop target told when a drag starts, each update with its hover state, and on cancel.
/// </summary>
public interface IDragDropTarget
{
	void OnDragDropStarted();

	void OnDragDropUpdated(out bool isHovered);

	void OnDragDropCancelled();
}
