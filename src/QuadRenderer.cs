using UnityEngine;

/// <summary>
/// Draws a quad (a path end marker); its size and color are kept as state.
/// </summary>
public class QuadRenderer : MonoBehaviour
{
	public Vector2 Size { get; set; }

	public Color32 Color { get; set; }
}
