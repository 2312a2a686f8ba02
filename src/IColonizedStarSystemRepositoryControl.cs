/// <summary>
/// What the server side may make the colonized star system repository do: outposts growing into
/// colonies, and influence converting systems.
/// </summary>
public interface IColonizedStarSystemRepositoryControl
{
	void ServerRefreshOutpostsState();

	void ServerCompleteOutpost(ColonizedStarSystem newColony);

	void RefreshInfluenceConversion();
}
