/*
 * Service that renders ship designs into numbered views. CreateView returns an id along with the
 * render texture to draw from, and the other view methods take that id to change content, size,
 * position or rotation, or to release the view.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IShipDesignRendererService : IService
{
	int AnimatedViewIndex { get; set; }

	int CreateView(int width, int height, out RenderTexture render, float posX, float posY);

	void ChangeViewContent(int viewId, ShipDesign shipDesign, bool playArrival);

	void UpdateViewContent(int viewId, ShipDesign shipDesign);

	void RotateView(int viewId, float angle);

	void ResetViewRotation(int viewId);

	bool SlotDummyInfoReady(int viewId);

	/// <summary>
	/// Outputs whether the named slot dummy was found, plus its world position and its projected
	/// position in pixels.
	/// </summary>
	void GetSlotDummyInfo(int viewId, string slotDummyName, out bool found, out Vector3 worldPosition, out Vector2 projectedPosInPixels);

	void ChangeViewSize(int viewId, int width, int height, float posX, float posY);

	void ChangeViewPos(int viewId, float posX, float posY);

	void ReleaseView(int viewId);

	void Disable();
	
	void Enable();
}
