using System.Collections.Generic;

/// <summary>
/// What the battle screens read about one fleet or garrison, whether from a setup or from the battle.
/// </summary>
public interface IEncounterGarrisonRequestedData
{
	int EmpireIndex { get; }

	GameNode EstimatedEscapeNode { get; }

	bool FullyInvolvedInEncounter { get; }

	GameEntityGUID GarrisonGUID { get; }

	Hero Hero { get; }

	GameEntityGUID HeroShipGUID { get; }

	int Ranking { get; }

	bool Reinforcement { get; }

	string GarrisonLocalizedName { get; }

	IEnumerable<IEncounterShipRequestedData> ShipsData { get; }
}
