using UnityEngine;

/// <summary>
/// A path, set under a ship model, that its squadrons fly when they meet enemy squadrons.
/// </summary>
public class GalaxySquadronMatchTrajectory : MonoBehaviour
{
}
