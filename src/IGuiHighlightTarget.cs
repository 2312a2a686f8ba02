/*
 * A GUI element that can create, update and destroy a tutorial highlight on a frame, with its
 * layer updated through the game window service.
 */
using Cyrotor;

public interface IGuiHighlightTarget
{
	StaticString TargetKey
	{
		get;
	}

	GuiHighlight Highlight
	{
		get;
	}

	bool IsActive
	{
		get;
	}

	void CreateHighlight(AgeTransform frame, TutorialGuiElement.Highlight highlight, int index);

	void Update();

	void DestroyHighlight(AgeTransform frame);

	void UpdateHighlightLayer(IGuiGameWindowService gameWindowService);
}
