/*
 * Draws one horizontal bar segment whose width is the provider's share of the maximum processing
 * power, with the provider's colour and tooltip. A left click moves the galaxy view to the
 * provider's position and a right click cancels the allocation. Hovering a segment that belongs to
 * a hacking program sets or clears that program's focus in its scan-node label panel. Refresh must
 * run before any callback, because each callback reads the provider or program stored there.
 */
using Cyrotor;
using UnityEngine;

public class AllocatedProcessingPowerCell : GuiBehaviour
{
	public GuiHackingProgram GuiProgram { get; private set; }

	public IProcessingPowerAllocationProvider AllocationProvider { get; private set; }

	public virtual void Refresh(IProcessingPowerAllocationProvider allocationProvider, float maxProcessingPower, AgeTransform container)
	{
		this.AllocationProvider = allocationProvider;
		// GuiProgram stays null when the provider is not a GuiHackingProgram, and the hover
		// callbacks then return at once.
		this.GuiProgram = (allocationProvider as GuiHackingProgram);
		base.AgeTransform.Visible = true;
		// The absolute allocation is used, so negative allocations still get a width, and a max of
		// zero or less gives a ratio of 0 instead of dividing by it. Example: allocation -30 with
		// max 120 gives 0.25, so a 400-wide container gives a width of 100.
		float allocationRatio = (maxProcessingPower <= 0f) ? 0f : (Mathf.Abs(allocationProvider.ProcessingPowerAllocation) / maxProcessingPower);
		base.AgeTransform.Width = container.Width * allocationRatio;
		// An empty segment is hidden and keeps its previous colour and tooltip, because the rest
		// of the setup is skipped.
		if (base.AgeTransform.Width == 0f)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.Background.Image = AgeManager.Instance.FindDynamicTexture("SolidColorWhite", false, false);
		this.Background.TintColor = allocationProvider.Color;
		this.Tooltip.Class = allocationProvider.TooltipClass;
		this.Tooltip.Target = allocationProvider;
		this.Tooltip.Context = Gui.PlayerEmpire;
		this.Tooltip.Content = allocationProvider.TooltipContent;
		// Preview allocations blink; every other refresh resets the blink modifiers, which stops a
		// blink left over from an earlier preview.
		if (allocationProvider.IsPreview)
		{
			this.BlinkingAnimation.StartAllModifiers(true, false);
		}
		else
		{
			this.BlinkingAnimation.ResetAllModifiers(false, false, true);
		}
	}

	public void OnClickCb(GameObject obj = null)
	{
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel((Vector3)this.AllocationProvider.GalaxyPosition);
	}

	public void OnRightClickCb(GameObject obj = null)
	{
		this.AllocationProvider.Cancel();
	}

	private void OnMouseEnterCb(GameObject obj)
	{
		if (this.GuiProgram == null)
		{
			return;
		}
		ScanNodeLabelsWindow window = ((Cyrotor.Unity.Gui.IGuiService)Gui.GuiService).GetWindow<ScanNodeLabelsWindow>(true);
		ScanNodeLabel nodeLabel = window.GetNodeLabel(this.GuiProgram.Program);
		if (nodeLabel != null)
		{
			// Defense programs go to the defensive panel and all others to the offensive one.
			// FocusedProgram is set before the message so the panel's handler can already read it.
			if (this.GuiProgram.ProgramDefinition is DefenseHackingProgramDefinition)
			{
				nodeLabel.DefensiveProgramsPanel.FocusedProgram = this.GuiProgram.Program;
				nodeLabel.DefensiveProgramsPanel.SendMessage("OnMouseEnterCb", base.gameObject, SendMessageOptions.RequireReceiver);
			}
			else
			{
				nodeLabel.OffensiveProgramsPanel.FocusedProgram = this.GuiProgram.Program;
				nodeLabel.OffensiveProgramsPanel.SendMessage("OnMouseEnterCb", base.gameObject, SendMessageOptions.RequireReceiver);
			}
		}
	}

	private void OnMouseLeaveCb(GameObject obj)
	{
		if (this.GuiProgram == null)
		{
			return;
		}
		ScanNodeLabelsWindow window = ((Cyrotor.Unity.Gui.IGuiService)Gui.GuiService).GetWindow<ScanNodeLabelsWindow>(true);
		ScanNodeLabel nodeLabel = window.GetNodeLabel(this.GuiProgram.Program);
		if (nodeLabel != null)
		{
			if (this.GuiProgram.ProgramDefinition is DefenseHackingProgramDefinition)
			{
				// Mirrors the enter handler: the focus is cleared before the panel gets the leave
				// message.
				nodeLabel.DefensiveProgramsPanel.FocusedProgram = null;
				nodeLabel.DefensiveProgramsPanel.SendMessage("OnMouseLeaveCb", base.gameObject, SendMessageOptions.RequireReceiver);
			}
			else
			{
				nodeLabel.OffensiveProgramsPanel.FocusedProgram = null;
				nodeLabel.OffensiveProgramsPanel.SendMessage("OnMouseLeaveCb", base.gameObject, SendMessageOptions.RequireReceiver);
			}
		}
	}

	public AgePrimitiveImage Background;

	public AgeTooltip Tooltip;

	public AgeTransform BlinkingAnimation;

	public AgeControlButton Button;
}
