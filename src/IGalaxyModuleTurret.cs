/// <summary>
/// A turret module: it deploys after a delay, in its order of appearance, and keeps the shots it
/// was ordered.
/// </summary>
public interface IGalaxyModuleTurret : IGalaxyModule
{
	int OrderOfAppearance { get; }

	void DeployIn(float delay);

	void ClearAllShootOrder();
}
