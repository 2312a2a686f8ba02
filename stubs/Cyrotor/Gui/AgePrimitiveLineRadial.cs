// Stand-in for the framework's GUI: a radial line keeps the state set on it; nothing is drawn.
using UnityEngine;

public class AgePrimitiveLineRadial : AgePrimitive
{

	public float Angle { get; set; }

	public float MinRadius { get; set; }

	public float MaxRadius { get; set; }

	public float Thickness { get; set; }
}
