/*
 * Records the result of applying a ground battle outcome: the chosen definition, the counts of
 * destroyed improvements and killed populations, and the loot.
 */
using Cyrotor.Unity.Game;

public class EventGroundBattleOutcomeApplied : EventOnGroundBattleOutcome
{
	public GroundBattleOutcomeDefinition GroundBattleOutcomeDefinition { get; private set; }

	public int DestroyedImprovements { get; private set; }

	public int KilledPopulations { get; private set; }

	public ResourceStock[] Loot { get; private set; }

	/// <summary>
	/// This overload leaves the definition null, both counts at zero and Loot null.
	/// </summary>
	public EventGroundBattleOutcomeApplied(Empire empire, Empire otherEmpire, GroundBattle groundBattle) : base(empire, otherEmpire, groundBattle) { }

	public EventGroundBattleOutcomeApplied(Empire empire, Empire otherEmpire, GroundBattle groundBattle, GroundBattleOutcomeDefinition groundBattleOutcomeDefinition, int destroyedImprovements, int killedPopulations, ResourceStock[] loot) : base(empire, otherEmpire, groundBattle)
	{
		this.GroundBattleOutcomeDefinition = groundBattleOutcomeDefinition;
		this.DestroyedImprovements = destroyedImprovements;
		this.KilledPopulations = killedPopulations;
		// A null loot array becomes an empty one, so readers of this overload can iterate Loot
		// without a null check.
		this.Loot = loot ?? new ResourceStock[0];
	}
}
