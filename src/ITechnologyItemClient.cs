/// <summary>
/// Receives dequeue and toggle requests from technology items and supplies a highlight frame
/// override.
/// </summary>
public interface ITechnologyItemClient
{
	AgeTransform HighlightFrameOverride { get; }

	void DequeueTechnology(GuiTechnology2 guiTechno);

	void OnToggleTechnologyItem(TechnologyItem2 technoItem);
}
