/*
 * Lists hacking operations in a prompt window and reacts when one is chosen. Bind gathers
 * operations from a list of operation GUIDs passed as the window parameter, or, without that list,
 * from the player's operations through the bound node. It then fills and arranges the table. Each
 * row gets this component as its client. When the parameter is a hacking program that targets
 * operations, a row is enabled only if the program can be launched on that operation. The reaction
 * to a selection depends on the current cursor.
 */
using System.Collections.Generic;
using Cyrotor.Unity.View;
using UnityEngine;

public class HackingOperationSelectorComponent : ContextualPromptComponent
{
	public AgeTransform LinesTable;
	public Transform LinePrefab;
	private List<HackingOperation> hackingOperations = new List<HackingOperation>();
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	public override void Bind(ContextualPromptWindow promptWindow, GameEntityGUID nodeGUID)
	{
		base.Bind(promptWindow, nodeGUID);
		// The list is reused, so it is cleared to drop the previous bind's operations.
		this.hackingOperations.Clear();

		// Check if we have an hacking service
		IHackingService service = Services.GetService<IHackingService>();
		Gui.AssertNotNull(service);

		// Use the operations specified in the parameter, otherwise those going through the node
		if (promptWindow.Parameter != null && promptWindow.Parameter is List<GameEntityGUID>)
		{
			List<GameEntityGUID> operationGUIDs = (List<GameEntityGUID>)promptWindow.Parameter;
			for (int i = 0; i < operationGUIDs.Count; i++)
			{
				// GUIDs the service cannot resolve to an operation are skipped, so the table can
				// be shorter than the parameter list.
				HackingOperation hackingOperation = service.GetHackingOperationByGUID(operationGUIDs[i]);
				if (hackingOperation != null)
				{
					this.hackingOperations.Add(hackingOperation);
				}
			}
		}
		else if (this.GameNode != null)
		{
			foreach (HackingOperation hackingOperation in service.GetEmpireHackingOperationsThroughNode(Gui.PlayerEmpire, this.GameNode.NodePosition, true))
			{
				this.hackingOperations.Add(hackingOperation);
			}
		}

		this.LinesTable.ReserveChildren(this.hackingOperations.Count, this.LinePrefab, "SelectHackingOperationLine");
		this.LinesTable.RefreshChildrenIList<HackingOperation>(this.hackingOperations, RefreshHackingOperationLine);
		this.LinesTable.ArrangeChildren(false);
	}

	public override void Unbind()
	{
		base.Unbind();
		this.hackingOperations.Clear();
		this.failureInfos.Clear();
	}

	private void RefreshHackingOperationLine(AgeTransform tableItem, HackingOperation hackingOperation, int index)
	{
		HackingOperationLine hackingOperationLine = tableItem.GetComponent<HackingOperationLine>();
		if (hackingOperationLine != null)
		{
			// The client is set before Refresh, so the row is already tied to this component while
			// it refreshes.
			hackingOperationLine.Client = this.gameObject;
			hackingOperationLine.Refresh(hackingOperation, false);

			// Failures are cleared for each row, so its tooltip lists only its own reasons.
			this.failureInfos.Clear();
			if (this.PromptWindow.Parameter != null && this.PromptWindow.Parameter is HackingProgramDefinition)
			{
				HackingProgramDefinition hackingProgramDefinition = (HackingProgramDefinition)this.PromptWindow.Parameter;
				if (hackingProgramDefinition.TargetType == HackingProgramDefinition.HackingTargetType.HackingOperation)
				{
					hackingOperationLine.AgeTransform.Enable = hackingProgramDefinition.CanBeLaunched(Gui.PlayerEmpire, hackingOperation, null, false, this.failureInfos);
					// The tooltip shows the failures that CanBeLaunched reported for this
					// operation.
					hackingOperationLine.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(this.failureInfos, Gui.Rounding.None);
				}
			}
		}
	}

	private void OnSelectHackingOperation(GuiHackingOperation guiHackingOperation)
	{
		ICursorService service = Services.GetService<ICursorService>();
		HackingProgramCursor programCursor = service.CurrentCursor as HackingProgramCursor;

		// When in hacking program selection state
		if (programCursor != null && programCursor.HackingProgramDefinition != null)
		{
			service.ChangeCursor(typeof(HackingOperationCursor), guiHackingOperation.HackingOperation, programCursor.HackingProgramDefinition);
			return;
		}

		// When in scan galaxy
		ScanGalaxyCursor scanCursor = service.CurrentCursor as ScanGalaxyCursor;
		if (scanCursor != null)
		{
			IHackingOperationRendererService hackingOperationRenderer = Services.GetService<IHackingOperationRendererService>();
			Game.AssertNotNull(hackingOperationRenderer);

			// Toggle the visibility
			hackingOperationRenderer.ToggleOperationVisibility(guiHackingOperation.HackingOperation.GUID);

			// No specific action, close the window
			this.PromptWindow.OnCloseCb();
			return;
		}
	}
}
