/*
 * Exposes the super colonize fleet action as a duration provider with a fixed duration of zero.
 * Its remaining turns come from how long the empire must wait for its next free super
 * colonization, and both localization keys return the same title key.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;


public class GuiSuperColonizeFleetAction : GuiEntityAction, IDurationProvider
{
	public GuiSuperColonizeFleetAction(SuperColonizeFleetActionDefinition definition) : base(definition, GuiEntityAction.ActionCategory.CategoryFleetAction)
	{
	}
	public int DurationTurns
	{
		get { return 0; }
	}

	public int RemainingTurns { get; private set; }

	public StaticString DurationLocalizationKey
	{
		get
		{
			return GuiSuperColonizeFleetAction.SuperColonizeFleetActionDurationTitle; ;
		}
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get
		{
			return GuiSuperColonizeFleetAction.SuperColonizeFleetActionDurationTitle; ;
		}
	}

	public void RefreshFromFleet(Fleet fleet)
	{
		// The empire property is floored, so 2.7 turns shows as 2. RemainingTurns stays 0 until
		// this method is called.
		this.RemainingTurns = Mathf.FloorToInt(fleet.Empire.GetPropertyValue(SimulationProperties.Empire.TurnsBeforeNextFreeSuperColonization));
	}

	private static readonly StaticString SuperColonizeFleetActionDurationTitle = new StaticString("%SuperColonizeFleetActionDurationTitle");
}
