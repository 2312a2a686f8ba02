/*
 * Shows the ion wave fleet action's duration and remaining turns for a fleet, with a localization
 * key that says whether those turns belong to the active effect or to the cooldown.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiFireIonWaveFleetAction : GuiEntityAction, IDurationProvider
{
	private static readonly StaticString FireIonWaveFleetActionDurationTitle = (StaticString)"%FireIonWaveFleetActionDurationTitle";

	private static readonly StaticString FireIonWaveFleetActionCooldownTitle = (StaticString)"%FireIonWaveFleetActionCooldownTitle";

	public GuiFireIonWaveFleetAction(FireIonWaveFleetActionDefinition definition) : base(definition, GuiEntityAction.ActionCategory.CategoryFleetAction)
	{
	}

	public int DurationTurns { get; private set; }

	/// <summary>
	/// Holds the active effect's turns left, the cooldown turns, or -1 when neither applies;
	/// RemainingTurnsLocalizationKey gives the meaning.
	/// </summary>
	public int RemainingTurns { get; private set; }

	public StaticString DurationLocalizationKey
	{
		get
		{
			return GuiFireIonWaveFleetAction.FireIonWaveFleetActionDurationTitle;
		}
	}

	public StaticString RemainingTurnsLocalizationKey { get; private set; }

	public void RefreshFromFleet(Fleet fleet)
	{
		DepartmentOfLabour agency = fleet.Empire.GetAgency<DepartmentOfLabour>();
		Gui.AssertNotNull(agency);
		FireIonWaveFleetAction entityActionByEntityAndType = agency.GetEntityActionByEntityAndType<FireIonWaveFleetAction>(fleet);
		// An action already running on the fleet reports its remaining turns under the duration
		// key and returns early, leaving DurationTurns at its previous value.
		if (entityActionByEntityAndType != null)
		{
			this.RemainingTurns = entityActionByEntityAndType.RemainingTurns;
			this.RemainingTurnsLocalizationKey = GuiFireIonWaveFleetAction.FireIonWaveFleetActionDurationTitle;
			return;
		}
		FireIonWaveFleetActionDefinition fireIonWaveFleetActionDefinition = base.EntityActionDefinition as FireIonWaveFleetActionDefinition;
		int turnsBeforeActionIsReady = fireIonWaveFleetActionDefinition.GetTurnsBeforeActionIsReady(fleet);
		// Otherwise a positive wait until ready is shown as cooldown; zero or less sets
		// RemainingTurns to -1 and leaves the key unchanged.
		if (turnsBeforeActionIsReady > 0)
		{
			this.RemainingTurns = turnsBeforeActionIsReady;
			this.RemainingTurnsLocalizationKey = GuiFireIonWaveFleetAction.FireIonWaveFleetActionCooldownTitle;
		}
		else
		{
			this.RemainingTurns = -1;
		}
		this.DurationTurns = fireIonWaveFleetActionDefinition.Duration;
	}
}
