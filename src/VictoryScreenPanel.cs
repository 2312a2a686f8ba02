/// <summary>
/// Base for victory screen panels: Bind stores the summary before calling OnBind, and Unbind calls
/// OnUnbind before clearing it, so overrides can read EndGameSummary in both. Show and Hide toggle
/// visibility.
/// </summary>
public abstract class VictoryScreenPanel : GuiBehaviour
{
	// Properties
	protected EndGameSummary EndGameSummary { get; private set; }

	// Methods
	public void Bind(EndGameSummary endGameSummary, VictoryScreenGuiElement guiElement)
	{
		this.EndGameSummary = endGameSummary;
		this.OnBind(guiElement);
	}

	public void Unbind()
	{
		this.OnUnbind();
		this.EndGameSummary = null;
	}

	public void Show()
	{
		this.AgeTransform.Visible = true;
	}

	public void Hide()
	{
		this.AgeTransform.Visible = false;
	}

	public virtual void OnLoad()
	{
	}

	public virtual void OnUnload()
	{
	}

	// Virtual Methods
	protected virtual void OnBind(VictoryScreenGuiElement guiElement)
	{
	}

	protected virtual void OnUnbind()
	{
	}
}
