using UnityEngine;

/// <summary>
/// Sits at the root of a ship model and drives the particle systems of its modules.
/// </summary>
public class GalaxyModuleParticleSystemController : MonoBehaviour
{
}
