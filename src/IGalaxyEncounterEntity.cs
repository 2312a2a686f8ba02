/// <summary>
/// A battle entity as the battle view shows it: the simulation side plus its place at any time.
/// </summary>
public interface IGalaxyEncounterEntity : IEncounterEntity, IEncounterEntityWithPositionAtTime
{
}
