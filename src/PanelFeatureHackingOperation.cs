/*
 * Shows a hacking operation's progress, remaining turns and whether enemy tracing is under way.
 * Bind rejects a null target or context, a target that is not a GuiHackingOperation, and an
 * operation that is missing or has no Start. Trace operations hide the panel instead. The hacking
 * service then fills the reused list of tracing operations, and a non-empty list shows the enemy
 * trace label.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHackingOperation : GuiPanelFeature
{
	public AgePrimitiveLabel ProgressValueLabel;
	public AgePrimitiveLabel RemainingTurnsCountLabel;

	public AgePrimitiveLabel EnemyTraceLabel;

	public PanelFeatureHackingOperation()
	{
	}

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);

		if (target == null)
		{
			this.FailAndHide("Target is null.");
			return;
		}
		if (context == null)
		{
			this.FailAndHide("Context is null.");
			return;
		}
		GuiHackingOperation guiHackingOperation = this.target as GuiHackingOperation;
		if (guiHackingOperation == null)
		{
			this.FailAndHide("Target '{0}' is not a GuiHackingOperation.", this.target);
			return;
		}
		if (guiHackingOperation.HackingOperation == null || guiHackingOperation.HackingOperation.Start == null)
		{
			this.FailAndHide("Target '{0}' is not valid in its current state.", this.target);
			return;
		}
		if (guiHackingOperation.HackingOperation.IsTraceOperation)
		{
			this.AgeTransform.Visible = false;
			return;
		}
		float progressRatio = guiHackingOperation.ProgressRatio;
		// The per-turn gain is capped at what is left to complete. For example, a ratio of 0.8
		// with net progress 0.3 shows a gain of 0.2. A gain of zero or less shows the ratio alone.
		var progressPerTurn = Mathf.Min(guiHackingOperation.NetProgress, 1.0f - progressRatio);
		if (progressPerTurn > 0)
		{
			this.ProgressValueLabel.Text = string.Format("{0} ({1})", Gui.HighlightText(progressRatio.ToString(0, true, false)), progressPerTurn.ToString(0, true, true));
		}
		else
		{
			this.ProgressValueLabel.Text = Gui.HighlightText(progressRatio.ToString(0, true, false));
		}

		// Any count above 999 turns is shown as the infinite marker instead of a number.
		this.RemainingTurnsCountLabel.Text = guiHackingOperation.RemainingTurns > 999 ? "[infinite]" : guiHackingOperation.RemainingTurns.ToString() + "[turn]";


		IHackingService hackingService = Services.GetService<IHackingService>();
		Gui.AssertNotNull(hackingService);

		hackingService.FillTracingOperations(guiHackingOperation.HackingOperation.GUID, this.tracingOperations);
		// The label's visibility depends only on the list's count after FillTracingOperations has
		// run.
		EnemyTraceLabel.Visible = (this.tracingOperations.Count > 0);

		this.AgeTransform.ArrangeChildren();
	}

	private List<HackingOperation> tracingOperations = new List<HackingOperation>();
}
