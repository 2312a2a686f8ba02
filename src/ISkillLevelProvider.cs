/// <summary>
/// Exposes a current level and whether levels are still pending.
/// </summary>
public interface ISkillLevelProvider
{
	int Level { get; }

	bool HasPendingLevels { get; }
}
