using UnityEngine;

/// <summary>
/// A path, set under a ship model, that squadrons fly when they attack it.
/// </summary>
public class GalaxySquadronAssaultTrajectory : MonoBehaviour
{
}
