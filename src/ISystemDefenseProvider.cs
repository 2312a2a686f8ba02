/// <summary>
/// Exposes a colonized system's defense and citadel defense as stock, max, net and ratio. It also
/// gives troop counts per troop type for both, and a formatted troop summary.
/// </summary>
public interface ISystemDefenseProvider
{
	ColonizedStarSystem ColonizedStarSystem { get; }

	float DefenseStock { get; }

	float DefenseMax { get; }

	float DefenseNet { get; }

	float DefenseRatio { get; }

	float CitadelDefenseStock { get; }

	float CitadelDefenseMax { get; }

	float CitadelDefenseNet { get; }

	float CitadelDefenseRatio { get; }

	int GetTroopCount(GroundBattleTroopType type);

	int GetCitadelTroopCount(GroundBattleTroopType type);

	string FormatTroops();
}
