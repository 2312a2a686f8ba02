/// <summary>
/// A change from one galaxy view level to another, running until it is ended.
/// </summary>
public class GalaxyViewLevelTransition
{
	public GalaxyViewLevelTransition(GalaxyViewLevel from, GalaxyViewLevel to, float duration)
	{
		this.From = from;
		this.To = to;
		this.Duration = duration;
		this.IsRunning = true;
	}

	public GalaxyViewLevel From { get; private set; }

	public GalaxyViewLevel To { get; private set; }

	public float Duration { get; private set; }

	public bool IsRunning { get; private set; }

	public void End()
	{
		this.IsRunning = false;
	}
}
