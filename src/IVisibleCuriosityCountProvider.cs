/// <summary>
/// Exposes how many visible curiosities are searchable.
/// </summary>
public interface IVisibleCuriosityCountProvider
{
	int SearchableCuriosityCount { get; }
}
