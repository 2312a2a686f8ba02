/// <summary>
/// A window that shows battle play cards and owns the selected encounter plays they stand for.
/// </summary>
public interface ISelectedEncounterPlayProvider
{
}
