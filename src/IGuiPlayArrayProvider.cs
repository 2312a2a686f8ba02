/// <summary>
/// Exposes a GuiBattlePlayCard array through one read-only UnlockedPlays property.
/// </summary>
public interface IGuiPlayArrayProvider
{
	GuiBattlePlayCard[] UnlockedPlays
	{
		get;
	}
}
