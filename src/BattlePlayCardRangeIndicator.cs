// The game's indicator of the optimal range of a flotilla for a battle play card.
public class BattlePlayCardRangeIndicator : GuiBehaviour
{
	public int RangeIndex { get; private set; }

	public Empire Empire { get; private set; }

	public void Refresh(int rangeIndex, Empire empire, object context)
	{
		this.RangeIndex = rangeIndex;
		this.Empire = empire;
	}
}
