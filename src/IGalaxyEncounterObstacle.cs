/// <summary>
/// A battle view entity that squadrons and cameras steer around.
/// </summary>
public interface IGalaxyEncounterObstacle
{
}
