// The game's service that finds the galaxy view entity placed at a node position.
using Cyrotor.Unity.Framework;

public interface IGalaxyPositioningService : IService
{
	T GetGalaxyEntity<T>(NodePosition nodePosition) where T : GalaxyEntity;
}
