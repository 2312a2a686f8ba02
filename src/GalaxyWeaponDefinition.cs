using UnityEngine;

/// <summary>
/// How a weapon looks in the battle view: the effects material of its projectiles.
/// </summary>
public class GalaxyWeaponDefinition : MonoBehaviour
{
	public HxFxEvolverMaterial ProjectileMaterial;
}
