using System;
using System.Collections.Generic;

/// <summary>
/// Lets the player pick which garrison of an orbit to attack.
/// </summary>
public class TargetSelectionModalWindow : GuiModalWindow
{
	private readonly List<EntityActionContext_Garrison> targets = new List<EntityActionContext_Garrison>();

	public event Action<EntityActionContext_Garrison> TargetSelected;

	public event Action SelectionCanceled;

	public GameNode Orbit { get; private set; }

	public IList<EntityActionContext_Garrison> Targets
	{
		get
		{
			return this.targets;
		}
	}

	public void ShowTargets(IEnumerable<EntityActionContext_Garrison> targets, GameNode orbit)
	{
		this.targets.Clear();
		this.targets.AddRange(targets);
		this.Orbit = orbit;
		Gui.GuiService.ShowWindow(this, false);
	}

	public void SelectTarget(EntityActionContext_Garrison target)
	{
		if (this.TargetSelected != null)
		{
			this.TargetSelected(target);
		}

		Gui.GuiService.HideWindow(this, false, true);
	}

	public void Cancel()
	{
		if (this.SelectionCanceled != null)
		{
			this.SelectionCanceled();
		}

		Gui.GuiService.HideWindow(this, false, true);
	}
}
