/// <summary>
/// The dragged side of a drag-and-drop: applies a drop onto a target, or reacts to cancellation.
/// </summary>
public interface IDragDropClient
{
	void ApplyDrop(IDragDropTarget dragDropTarget);

	void OnDragDropCancelled();
}
