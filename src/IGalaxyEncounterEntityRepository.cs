/// <summary>
/// The battle view's entities by encounter GUID; entities built during ignition register here.
/// </summary>
public interface IGalaxyEncounterEntityRepository
{
	void Register(IGalaxyEncounterEntity entity);

	bool TryGetValue(GameEntityGUID encounterEntityGUID, out IGalaxyEncounterEntity entity);
}
