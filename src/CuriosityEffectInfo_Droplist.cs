/// <summary>
/// The reward a curiosity drew from a droplist.
/// </summary>
public class CuriosityEffectInfo_Droplist : CuriosityEffectInfo
{
	public CuriosityEffectInfo_Droplist(IDroppable reward)
	{
		this.Reward = reward;
	}

	public IDroppable Reward { get; private set; }

	public override string GetEffectRewardInfo()
	{
		Droppable droppable = this.Reward as Droppable;
		return (droppable != null) ? droppable.ToGuiString() : string.Empty;
	}
}
