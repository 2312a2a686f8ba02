/// <summary>
/// A quest service whose running quests can be looked at for debugging.
/// </summary>
public interface IQuestDebugInfoProvider
{
}
