/*
 * Shows a colonized system's pending constructions and turns the cancel and drag gestures into
 * cancel and move orders. Bind hooks the queue's CollectionChanged event so that any change marks
 * the panel dirty. Refresh then rebinds one line per pending construction, in queue order. A drag
 * runs through OnDragStarted, OnDragMoved and OnDragCompleted in that order. The start Y saved in
 * OnDragStarted puts the line back when it is dropped; the real move happens through the posted
 * order and the next Refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// The construction queue of a star system: a line a construction, in queue order; a line is
/// cancelled from its cancel button and dragged up or down the queue.
/// </summary>
public class StarSystemQueuePanel : GuiPanel
{
	public AgeControlButton ExpandButton;

	public AgeTransform ConstructionTable;

	public Transform ConstructionLinePrefab;

	private ConstructionQueue constructionQueue;

	/// <summary>
	/// This list is shared by all lines during one Refresh, so a line's estimate can use the
	/// surplus left by the lines above it. It is cleared before the first line.
	/// </summary>
	private List<IStock> previousConstructionSurplus = new List<IStock>();

	private ConstructionLine draggedConstructionLine;

	private float draggedConstructionLineY;

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.constructionQueue = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(colonizedStarSystem);
		if (this.constructionQueue != null)
		{
			this.constructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
		}
		this.Dirty = true;
	}

	public void Unbind()
	{
		if (this.constructionQueue != null)
		{
			this.constructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
			this.constructionQueue = null;
		}
		foreach (ConstructionLine constructionLine in this.ConstructionTable.GetChildren<ConstructionLine>(true))
		{
			constructionLine.Unbind();
		}
		// Clearing the drag state means a drag still in progress completes as a no-op.
		this.draggedConstructionLine = null;
		this.ColonizedStarSystem = null;
	}

	/// <summary>
	/// The lines are refreshed in queue order: each one's turns add to those of the lines above.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		List<Construction> constructions = new List<Construction>();
		// Without a queue, every line is unbound and none is bound again.
		if (this.constructionQueue != null)
		{
			constructions.AddRange(this.constructionQueue.PendingConstructions);
		}
		foreach (ConstructionLine constructionLine in this.ConstructionTable.GetChildren<ConstructionLine>(true))
		{
			if (constructionLine.Construction != null)
			{
				constructionLine.Unbind();
			}
		}
		this.ConstructionTable.ReserveChildren(constructions.Count, this.ConstructionLinePrefab, "ConstructionLine");
		this.previousConstructionSurplus.Clear();
		int turnOffset = 0;
		// Line i is bound to construction i. ReserveChildren has made at least as many children as
		// there are constructions.
		List<ConstructionLine> constructionLines = this.ConstructionTable.GetChildren<ConstructionLine>(true);
		for (int index = 0; index < constructions.Count; index++)
		{
			constructionLines[index].Bind(constructions[index], this.ColonizedStarSystem, base.gameObject);
			// turnOffset is passed by ref, so each line adds its turns to the running total for
			// the lines below it.
			constructionLines[index].Refresh(index, ref turnOffset, this.previousConstructionSurplus);
		}
		this.ConstructionTable.ArrangeChildren(false);
	}

	private void OnCancelConstruction(ConstructionLine constructionLine)
	{
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Order order = new OrderCancelConstruction(activePlayerController.Empire.Index, this.ColonizedStarSystem.GUID, constructionLine.Construction.GUID);
		activePlayerController.PostOrder(order);
	}

	private void OnDragStarted(ConstructionLine constructionLine)
	{
		this.draggedConstructionLine = constructionLine;
		this.draggedConstructionLineY = constructionLine.AgeTransform.Y;
	}

	private void OnDragMoved(Vector2 offset)
	{
		if (this.draggedConstructionLine != null)
		{
			// Only the vertical part of the offset is used, so the line follows the pointer up and
			// down the table.
			this.draggedConstructionLine.AgeTransform.Y += offset.y;
		}
	}

	/// <summary>
	/// The dragged line takes the place after the lines that stand above it where it is dropped.
	/// </summary>
	private void OnDragCompleted(ConstructionLine constructionLine)
	{
		// A completion for any line other than the one being dragged is ignored.
		if (this.draggedConstructionLine != constructionLine)
		{
			return;
		}
		this.draggedConstructionLine = null;
		// The new index counts the other bound lines with a smaller Y than the dropped line. For
		// example, with A, B and C at Y 0, 40 and 80, dropping C at Y 30 counts only A, giving
		// index 1, so C moves between A and B.
		int index = 0;
		List<ConstructionLine> constructionLines = this.ConstructionTable.GetChildren<ConstructionLine>(false);
		for (int lineIndex = 0; lineIndex < constructionLines.Count; lineIndex++)
		{
			if (constructionLines[lineIndex] != constructionLine && constructionLines[lineIndex].Construction != null && constructionLines[lineIndex].AgeTransform.Y < constructionLine.AgeTransform.Y)
			{
				index++;
			}
		}
		// The line returns to its starting Y. Its new position shows only after the queue changes
		// and the panel refreshes.
		constructionLine.AgeTransform.Y = this.draggedConstructionLineY;
		// If the line was dropped back at its current queue position, no order is posted.
		if (index == this.constructionQueue.PendingConstructions.IndexOf(constructionLine.Construction))
		{
			return;
		}
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Order order = new OrderMoveConstruction(activePlayerController.Empire.Index, this.ColonizedStarSystem.GUID, constructionLine.Construction.GUID, index);
		activePlayerController.PostOrder(order);
	}

	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}
}
