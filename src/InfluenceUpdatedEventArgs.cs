/// <summary>
/// Event data carrying an int array, EmpiresFleetWhoseInfluenceChanged, kept as the same array
/// passed in.
/// </summary>
public class InfluenceUpdatedEventArgs : System.EventArgs
{
	public InfluenceUpdatedEventArgs(int[] empiresFleetWhoseInfluenceChanged)
	{
		this.EmpiresFleetWhoseInfluenceChanged = empiresFleetWhoseInfluenceChanged;
	}

	public int[] EmpiresFleetWhoseInfluenceChanged { get; private set; }
}
