/// <summary>
/// The term by which a colonized star system passes from one empire to the other.
/// </summary>
public class DiplomaticTermStarSystemExchange : DiplomaticTerm
{
	public DiplomaticTermStarSystemExchange(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application, GameEntityGUID colonizedStarSystemGUID) : base(empireWhichProposes, empireWhichReceives, application)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystemGUID;
	}

	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }
}
