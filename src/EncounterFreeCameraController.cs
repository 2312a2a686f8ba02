using UnityEngine;

/// <summary>
/// The battle camera the player flies freely; it keeps the target it follows.
/// </summary>
public class EncounterFreeCameraController : MonoBehaviour
{
	public virtual ICameraTarget Target { get; set; }
}
