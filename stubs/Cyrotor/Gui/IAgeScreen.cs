// Stand-in for the framework's GUI: a screen is the root transform that its windows live under.
using UnityEngine;

public interface IAgeScreen
{
	AgeTransform Root
	{
		get;
	}

	Vector2 LocalToCameraPoint(Vector3 localPoint);
}
