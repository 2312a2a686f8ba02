/// <summary>
/// Carries the happiness provider whose status changed; it is set once, when the event is built.
/// </summary>
public class HappinessStatusChangedEventArgs : System.EventArgs
{
	public HappinessStatusChangedEventArgs(IHappinessProvider happinessProvider)
	{
		this.HappinessProvider = happinessProvider;
	}

	public IHappinessProvider HappinessProvider { get; private set; }
}
