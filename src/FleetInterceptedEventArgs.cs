/// <summary>
/// Event data pairing an empire with a fleet, both fixed at construction.
/// </summary>
public class FleetInterceptedEventArgs : System.EventArgs
{
	public FleetInterceptedEventArgs(Empire empire, Fleet fleet)
	{
		this.Empire = empire;
		this.Fleet = fleet;
	}

	public Empire Empire { get; private set; }

	public Fleet Fleet { get; private set; }
}
