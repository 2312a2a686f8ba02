/// <summary>
/// Event data holding one galaxy view level transition, set at construction.
/// </summary>
public class GalaxyViewLevelTransitionChangeEventArgs : System.EventArgs
{
	public GalaxyViewLevelTransitionChangeEventArgs(GalaxyViewLevelTransition transition)
	{
		this.Transition = transition;
	}

	public GalaxyViewLevelTransition Transition { get; private set; }
}
