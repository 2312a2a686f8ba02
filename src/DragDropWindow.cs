// The game's window that carries a dragged item (population, ghost population) from its client to its drop targets.
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Input;

public class DragDropWindow : GuiWindow
{
	public GuiBehaviour PopulationDraggedItem;

	public GuiBehaviour GhostPopulationDraggedItem;

	private readonly List<IDragDropTarget> targets = new List<IDragDropTarget>();

	public IDragDropClient Client { get; private set; }

	public GuiBehaviour DraggedItem { get; private set; }

	public object DragContext { get; private set; }

	public bool IsDragDropInProgress
	{
		get
		{
			return this.Client != null;
		}
	}

	public void StartDragDrop(IDragDropClient client, GuiBehaviour draggedItem, IEnumerable<IDragDropTarget> targets, object dragContext, bool instant = false)
	{
		this.Client = client;
		this.DraggedItem = draggedItem;
		this.DragContext = dragContext;
		this.targets.Clear();
		this.targets.AddRange(targets);
		for (int i = 0; i < this.targets.Count; i++)
		{
			this.targets[i].OnDragDropStarted();
		}
	}

	// The dragged item released drops on the target under the cursor, if any; the drag then ends as a
	// cancelled one does, the targets and the client putting back what the drag changed.
	public void Drop()
	{
		IDragDropTarget target = this.targets.Find(each =>
		{
			bool isHovered;
			each.OnDragDropUpdated(out isHovered);
			return isHovered;
		});
		if (target != null && this.Client != null)
		{
			this.Client.ApplyDrop(target);
		}
		this.CancelDragDrop();
	}

	// Exit cancels the drag in progress; the screens hand their input here during a drag.
	public override bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.Exit && this.IsDragDropInProgress)
		{
			this.CancelDragDrop();
			return true;
		}
		return base.HandleInput(inputAction);
	}

	public void CancelDragDrop()
	{
		IDragDropClient client = this.Client;
		PopulationEnumerator.DragInfo.DragInProgress = false;
		for (int i = 0; i < this.targets.Count; i++)
		{
			this.targets[i].OnDragDropCancelled();
		}
		this.targets.Clear();
		this.Client = null;
		this.DraggedItem = null;
		if (client != null)
		{
			client.OnDragDropCancelled();
		}
	}
}
