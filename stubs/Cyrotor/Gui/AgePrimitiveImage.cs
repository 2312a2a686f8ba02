// Stand-in for the framework's GUI: an image keeps the texture set on it; nothing is drawn.
using UnityEngine;

public class AgePrimitiveImage : AgePrimitive
{
	public Texture2D Image { get; set; }

	public Texture Texture { get; set; }
}
