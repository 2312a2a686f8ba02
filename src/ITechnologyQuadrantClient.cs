/// <summary>
/// Receives sector clicks from a technology quadrant and supplies a highlight frame override.
/// </summary>
public interface ITechnologyQuadrantClient
{
	AgeTransform HighlightFrameOverride { get; }

	void OnSectorClick(TechnologyQuadrantItem item);
}
