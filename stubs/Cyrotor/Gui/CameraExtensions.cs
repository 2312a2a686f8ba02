// Stand-in for the framework's camera helper: a world point in GUI coordinates (pixels, origin at the top left).
namespace Cyrotor.Unity.Gui
{
	using UnityEngine;

	public static class CameraExtensions
	{
		public static Vector2 WorldToGuiPoint(this Camera camera, Vector3 worldPosition)
		{
			Vector3 screenPoint = camera.WorldToScreenPoint(worldPosition);
			return new Vector2(screenPoint.x, (float)Screen.height - screenPoint.y);
		}
	}
}
