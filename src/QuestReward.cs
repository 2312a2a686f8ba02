// The game's quest reward as the GUI shows it; only its display states are used here.
public class QuestReward
{
	public enum State
	{
		Locked,
		Collected,
		Owned
	}
}
