using Cyrotor.Unity.Audio;
using UnityEngine;

/// <summary>
/// How a citadel weapon's shot looks: the projectile and explosion prefabs, the curves its flight
/// follows, and the explosion sound.
/// </summary>
public class GalaxyCitadelWeaponDefinition : GalaxyWeaponDefinition
{
	public GameObject ProjectilePrefab;

	public GameObject ExplosionPrefab;

	public UnityEngine.AnimationCurve PositionInterpolationCurve = UnityEngine.AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public UnityEngine.AnimationCurve RotationInterpolationCurve = UnityEngine.AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public UnityEngine.AnimationCurve SizeAnimationCurve = UnityEngine.AnimationCurve.Linear(0f, 1f, 1f, 1f);

	public AudioMaterial ExplosionAudioMaterial;
}
