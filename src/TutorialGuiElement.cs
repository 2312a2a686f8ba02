using Cyrotor.Unity.Gui;

/// <summary>
/// GUI data of a tutorial step, including the highlights it draws around targets.
/// </summary>
public class TutorialGuiElement : GuiElement
{
	/// <summary>
	/// One highlight a tutorial step draws around a target.
	/// </summary>
	public class Highlight
	{
	}
}
