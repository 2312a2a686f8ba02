/// <summary>
/// Weapon kinds for a module's Type attribute; Undefined, the zero value, remains when the
/// attribute is absent.
/// </summary>
public enum WeaponType
{
	Undefined,
	Destruction,
	Missile,
	Flack,
	BoardingPod
}
