using UnityEngine;

/// <summary>
/// Renders ships fading in and out of invisibility; a ship's fade lasts AnimationDuration (in the
/// same time units the ships use for their invisibility status).
/// </summary>
public class ShipInvisibilityRenderer : MonoBehaviour
{
	public float AnimationDuration = 1f;
}
