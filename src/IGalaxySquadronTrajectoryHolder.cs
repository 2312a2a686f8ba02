/// <summary>
/// A battle view entity carrying the trajectories its squadrons fly.
/// </summary>
public interface IGalaxySquadronTrajectoryHolder
{
	GalaxySquadronMatchTrajectory[] Trajectories { get; }
}
