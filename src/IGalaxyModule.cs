/// <summary>
/// A visual module of a ship model (hull, shield, turret, thruster...) that arrives, leaves and is
/// deactivated with the ship, each after a delay in seconds.
/// </summary>
public interface IGalaxyModule
{
	void SetInitialStatus(bool arrived, GalaxyModuleStatusModifier modifier);

	void ArriveIn(float delay, GalaxyModuleStatusModifier modifier);

	void LeaveIn(float delay);

	void DeactivateIn(float delay);

	void ForceLoadIFN();
}
