// Stand-in for the framework's GUI: a frame that can be expanded or collapsed; the state is kept in memory.
public class GuiFrameExpander : GuiBehaviour
{
	public bool Expanded { get; private set; }

	public void ForceExpansion(bool expand)
	{
		this.Expanded = expand;
	}

	public void ToggleExpansion()
	{
		this.Expanded = !this.Expanded;
	}
}
