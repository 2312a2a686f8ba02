/// <summary>
/// How many things a curiosity revealed.
/// </summary>
public class CuriosityEffectInfo_Reveal : CuriosityEffectInfo
{
	public CuriosityEffectInfo_Reveal(int count)
	{
		this.Count = count;
	}

	public int Count { get; private set; }

	public override string GetEffectRewardInfo()
	{
		return "+" + this.Count;
	}
}
