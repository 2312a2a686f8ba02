// Stand-in for the framework's GUI: a screen component whose root is its own transform; nothing is drawn.
using UnityEngine;

public class AgeScreen : MonoBehaviour, IAgeScreen
{
	public AgeTransform Root
	{
		get
		{
			return this.GetComponent<AgeTransform>();
		}
	}

	public static Vector2 LocalToCameraPoint(Vector3 localPoint)
	{
		return new Vector2(localPoint.x, localPoint.y);
	}

	Vector2 IAgeScreen.LocalToCameraPoint(Vector3 localPoint)
	{
		return AgeScreen.LocalToCameraPoint(localPoint);
	}

	public class ResolutionMessage
	{
		public int Width { get; set; }

		public int Height { get; set; }
	}
}
