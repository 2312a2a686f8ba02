/*
 * Colonize button for a fleet. It can execute only when the base checks pass and the game window
 * service reports no focused star system. Its tooltip adds an over-colonization warning once the
 * empire's system count reaches the threshold. A click posts no order; it selects the fleet's star
 * system in the galaxy view.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

using UnityEngine;

#endregion

public class FleetActionButtonColonize : FleetActionButton
{
	#region Constructors and Destructors
	private WeakReference<IGuiGameWindowService> gameWindowService;

	public FleetActionButtonColonize()
	{
	}

	#endregion

	#region Properties

	private IGuiGameWindowService GameWindowService
	{
		get
		{
			if (this.gameWindowService == null)
			{
				// The weak reference is fetched once; Target can still be null, and CanBeExecuted
				// treats that as no focused system.
				this.gameWindowService = Services.GetServiceWeakRef<IGuiGameWindowService>();
			}
			return this.gameWindowService != null ? this.gameWindowService.Target : null;
		}
	}
	#endregion
	
	#region Methods

	protected override bool CanBeExecuted()
	{
		if (!base.CanBeExecuted())
		{
			return false;
		}

		if (GameWindowService != null && this.GameWindowService.FocusedStarSystemNode != null)
		{
			return false;
		}

		return true;
	}

	protected override void RefreshTooltip()
	{
		// Base content is built first and then overwritten below, keeping whatever class and
		// target the base set.
		base.RefreshTooltip();
		
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		string desc = Gui.GetLocalizedDescription(this.EntityActionDefinition.Name);
		int threshold = (int)this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
		int count = (int)this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
		// Example: threshold 5 and system count 5 show the warning; a constant of -2 gives a bonus
		// of 2 in the highlighted text. Empires that can use honor get a variant with no number.
		int bonus = (int)this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationConstant) * -1;
		if (count >= threshold)
		{
			if (this.PlayerEmpire.CanUseHonor)
			{
				desc += "\n" + Gui.Localize("%OverColonizationWarningHisshosDescription");
			}
			else
			{
				desc += "\n" + Gui.Localize("%OverColonizationWarningDescription", Gui.HighlightText(bonus.ToString()));
			}
		}
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(desc, this.failureInfos, Gui.Rounding.Ceil);
	}

	protected override void OnClick()
	{
		// The fleet's node index picks its game node; a node that is not a star system is caught
		// by the assert.
		var starSystemNode = (Gui.Game.Galaxy.GameNodes[(int)this.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode);
		Game.AssertNotNull(starSystemNode);

		var viewService = Services.GetService<IViewService>();
		var galaxyView = viewService.CurrentView as GalaxyView;
		Gui.AssertNotNull(galaxyView);
		Gui.AssertNotNull(viewService);
		Gui.AssertNotNull(viewService.CurrentView);

		Gui.PlaySound(0xABAEDDC5u);

		galaxyView.SelectGameNode(starSystemNode);


	}
	#endregion
}
