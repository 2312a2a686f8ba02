using UnityEngine;

/// <summary>
/// The bounds a ship model is given by hand, used instead of its renderer's bounds.
/// </summary>
public class BoundsHolder : MonoBehaviour
{
	public Bounds Bounds;
}
