/// <summary>
/// A turret that turns on three axes; its type is taken from its model's name.
/// </summary>
public class GalaxyModuleTurretThreeAxis : GalaxyModuleTurret
{
	public void ResetTurretType(string modelName)
	{
		this.TurretType = modelName;
	}
}
