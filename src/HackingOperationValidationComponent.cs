/*
 * Prompt section shown while choosing a hacking operation target. It displays the estimated
 * duration for the path from the operation start to the cursor, and adds a warning when a node on
 * that path holds a backdoor belonging to the player's empire. If the current cursor is not a
 * HackingOperationCursor with a start, the section hides itself and unbinds.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class HackingOperationValidationComponent : ContextualPromptComponent
{
	public AgePrimitiveLabel DurationLabel;

	public override void Bind(ContextualPromptWindow promptWindow, GameEntityGUID nodeGUID)
	{
		base.Bind(promptWindow, nodeGUID);
		AgeTransform.Visible = true;
		IHackingService hackingService = Services.GetService<IHackingService>();
		Gui.AssertNotNull(hackingService);
		HackingOperationCursor hackingOperationCursor = Gui.GetCursor() as HackingOperationCursor;
		if (hackingOperationCursor == null || hackingOperationCursor.OperationStart == null)
		{
			Unbind();
			return;
		}
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		Gui.AssertNotNull(positioningService);
		bool pathHasOwnBackdoor = false;
		for (int i = 0; i < hackingOperationCursor.OperationPathToCursor.Length; i++)
		{
			NodePosition nodePosition = hackingOperationCursor.OperationPathToCursor[i];
			GameNode gameNode = positioningService.GetGameNode(nodePosition);
			foreach (HackingOperationBackdoor backdoor in gameNode.HackingOperationBackdoors)
			{
				if (backdoor.Empire == Gui.PlayerEmpire)
				{
					pathHasOwnBackdoor = true;
					// This break leaves only the inner foreach; the check below ends the outer
					// loop at the first own backdoor.
					break;
				}
			}
			if (pathHasOwnBackdoor)
			{
				break;
			}
		}
		int estimatedDuration = hackingService.EstimateHackingOperationDuration(hackingOperationCursor.OperationStart, hackingOperationCursor.OperationPathToCursor);
		string text = Gui.Localize("%HackingOperationEstimatedTimeTitle", (object)Gui.HighlightText(estimatedDuration.ToString()));
		if (pathHasOwnBackdoor)
		{
			text = text + "\n" + Gui.Localize("%HackingOperationValidateTargetBackdoorWarning");
		}
		DurationLabel.Text = text;
	}

	public override void Unbind()
	{
		// Hidden before the base unbind, so this section is hidden on every unbind, including the
		// early exit in Bind.
		AgeTransform.Visible = false;
		base.Unbind();
	}
}
