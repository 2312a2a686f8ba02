/*
 * Keeps a target point on the galaxy plane and a zoom step index, and turns them into a camera
 * pose: a fixed pitch looking down at the target, backed off along the view direction by the
 * distance of the current step. Zoom steps are indexes into the distance array, from the farthest
 * at 0 to the closest at the last index. The mouse wheel moves one step at a time and SetZoomStep
 * clamps the result. Focusing an entity is allowed only at the closest step. ResetController saves
 * target and step before zeroing them, so RestoreLastCameraParameters can put them back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Camera controller of the galaxy overview: zoom steps over the galaxy plane (y = 0), from the farthest
/// to the closest, each with its layer, stepped by the mouse wheel, and a target point the camera looks at.
/// </summary>
public class GalaxyViewCameraController : MonoBehaviour, ICameraController
{
	/// <summary>
	/// One layer name per zoom step, matched by index to zoomStepDistances; both hold five entries
	/// by default.
	/// </summary>
	[SerializeField]
	private string[] layerDescriptorNamesByZoomIndex = new string[] { "GalaxyMapLayer", "InformativeGalaxyLayer", "ConstellationLayer", "SystemsLayer", "SystemOverviewLayer" };

	/// <summary>
	/// Distance from target to camera for each step, decreasing so that a higher index is closer.
	/// </summary>
	[SerializeField]
	private float[] zoomStepDistances = new float[] { 400f, 250f, 150f, 60f, 20f };

	/// <summary>
	/// Downward tilt in degrees about the x axis, used for every pose.
	/// </summary>
	[SerializeField]
	private float pitch = 60f;

	[SerializeField]
	private float fieldOfView = 40f;

	private Vector3 targetPosition;
	private Vector3 lastTargetPosition;
	private int lastZoomStep;
	private float dragRadiusScaleFactor = 1f;

	public float FieldOfView
	{
		get
		{
			return this.fieldOfView;
		}
		set
		{
			this.fieldOfView = value;
		}
	}

	public string[] LayerDescriptorNamesByZoomIndex
	{
		get
		{
			return this.layerDescriptorNamesByZoomIndex;
		}
	}

	public int ZoomStepCurrent { get; private set; }

	public int ZoomStepsCount
	{
		get
		{
			return this.zoomStepDistances.Length;
		}
	}

	public float DragRadiusScaleFactor
	{
		get
		{
			return this.dragRadiusScaleFactor;
		}
	}

	// The wheel turned forward zooms in by a step, backward out.
	private void Update()
	{
		float wheel = Input.mouseScrollDelta.y;
		if (wheel != 0f)
		{
			// A positive delta gives the next step, which is closer; SetZoomStep clamps, so
			// scrolling past either end keeps the step at 0 or at the last index.
			this.SetZoomStep(this.ZoomStepCurrent + ((wheel > 0f) ? 1 : -1), false);
		}
	}

	public Vector3 InterpolateMousePositionOnWorldPlane(Vector3 mousePosition, Camera camera = null)
	{
		if (camera == null)
		{
			camera = Camera.current;
		}

		if (camera == null)
		{
			// With no camera at all, screen x and y are mapped straight to world x and z.
			return new Vector3(mousePosition.x, 0f, mousePosition.y);
		}

		Ray ray = camera.ScreenPointToRay(mousePosition);
		// A ray parallel to the plane never meets y = 0, so the ray origin dropped onto the plane
		// is returned instead of dividing by zero.
		if (Mathf.Approximately(ray.direction.y, 0f))
		{
			return new Vector3(ray.origin.x, 0f, ray.origin.z);
		}

		// Solves origin.y + t * direction.y = 0 for t: an origin at y 100 with a direction y of
		// -0.5 gives t = 200, a point on the plane 200 units along the ray.
		return ray.GetPoint(-ray.origin.y / ray.direction.y);
	}

	public Vector3 GetTargetPositionFromGalaxyEntity(IGalaxyEntityWithFocus galaxyEntity)
	{
		return galaxyEntity != null ? galaxyEntity.Position : this.targetPosition;
	}

	public IGalaxyEntityWithFocus GetGalaxyEntityToFocus(List<IGalaxyEntityWithFocus> candidates)
	{
		IGalaxyEntityWithFocus nearest = null;
		float nearestDistance = float.MaxValue;
		for (int index = 0; index < candidates.Count; index++)
		{
			// Full 3D distance to the target point; on a tie the earlier candidate is kept, and an
			// empty list returns null.
			float distance = Vector3.Distance(candidates[index].Position, this.targetPosition);
			if (distance < nearestDistance)
			{
				nearestDistance = distance;
				nearest = candidates[index];
			}
		}

		return nearest;
	}

	public bool CanFocusGalaxyEntity()
	{
		// With no zoom steps this compares against -1 and is false.
		return this.ZoomStepCurrent == this.ZoomStepsCount - 1;
	}

	public void SetZoomStep(int zoomStep, bool immediate)
	{
		// Mathf.Max keeps the upper bound at 0 when there are no steps; with five distances, 7
		// becomes 4 and -1 becomes 0. The immediate flag has no effect here.
		this.ZoomStepCurrent = Mathf.Clamp(zoomStep, 0, Mathf.Max(0, this.ZoomStepsCount - 1));
	}

	public void ForceZoomingOnPosition(int zoomStep, Vector3 position)
	{
		this.targetPosition = position;
		this.SetZoomStep(zoomStep, true);
	}

	public void CenterOnPoint(Vector3 point, float dampingDuration)
	{
		this.targetPosition = point;
	}

	public void SetDragRadiusScaleFactor(float scaleFactor)
	{
		this.dragRadiusScaleFactor = scaleFactor;
	}

	public void ResetController()
	{
		// The current values are saved first so RestoreLastCameraParameters can return to them.
		this.lastTargetPosition = this.targetPosition;
		this.lastZoomStep = this.ZoomStepCurrent;
		this.targetPosition = Vector3.zero;
		this.ZoomStepCurrent = 0;
	}

	public void RestoreLastCameraParameters()
	{
		this.targetPosition = this.lastTargetPosition;
		this.ZoomStepCurrent = this.lastZoomStep;
	}

	public void OnGalaxyViewTechniqueChanged()
	{
	}

	public void GetCameraInitialTransformation(out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		// The initial pose is the one for the stored target at the current step.
		this.GetCameraTransformationFromTarget(this.targetPosition, null, out position, out rotation, out fieldOfView, true);
	}

	public void GetCameraTransformationFromTarget(Vector3 target, Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView, bool useCurrentZoomStep)
	{
		// The index is kept in range by SetZoomStep; with no steps the camera sits on the target
		// itself.
		float distance = this.ZoomStepsCount > 0 ? this.zoomStepDistances[this.ZoomStepCurrent] : 0f;
		rotation = Quaternion.Euler(this.pitch, 0f, 0f);
		// With a pitch of 60, rotation * forward is (0, -0.866, 0.5); subtracting it times 400
		// (step 0) from the origin puts the camera at about (0, 346.4, -200), above and behind the
		// target.
		position = target - (rotation * Vector3.forward) * distance;
		fieldOfView = this.fieldOfView;
	}

	public void GetCameraNearestTransformationFromCurrentPosition(Vector3 cameraPosition, Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView, bool useCurrentZoomStep)
	{
		// The camera position is dropped straight down onto the plane to become the target, and
		// the pose is built from that point.
		Vector3 target = new Vector3(cameraPosition.x, 0f, cameraPosition.z);
		this.GetCameraTransformationFromTarget(target, cameraReference, out position, out rotation, out fieldOfView, useCurrentZoomStep);
	}
}
