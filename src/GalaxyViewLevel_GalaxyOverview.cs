/*
 * Drives the galaxy overview level. It owns the GalaxyViewCameraController found on the same
 * object, decides where the camera starts when the level is activated, and tracks which focusable
 * galaxy entity the camera points at. ActivateAsync stores its choices in the activation fields,
 * and GetCameraInitialTransformation reads them, so the start transform reflects only an
 * activation that ran before it. While the level is focused, each Update asks the controller to
 * pick one entity from the list built by ResetEntitiesThatCanBeFocused. SetFocusedGalaxyEntity
 * then passes that entity to the galaxy view and fires the start and end focus callbacks. A zoom
 * forced by ZoomInOnNode stays flagged until its linked entity loses focus or the level unloads.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GalaxyViewLevel_GalaxyOverview : GalaxyViewLevel
{
	/// <summary>
	/// Taken from the same object in Awake. Most uses are null-checked because GetComponent may
	/// find nothing.
	/// </summary>
	private GalaxyViewCameraController cameraController;

	/// <summary>
	/// Candidates handed to the controller every focused Update. ResetEntitiesThatCanBeFocused
	/// rebuilds the list from the galaxy's game nodes that have a focusable component, and Unload
	/// empties it.
	/// </summary>
	private List<IGalaxyEntityWithFocus> galaxyEntitiesThatCanBeFocused = new List<IGalaxyEntityWithFocus>();

	/// <summary>
	/// When true, the camera resumes through the controller's own initial transformation.
	/// ActivateAsync sets it back to true on every activation unless parameter 0 is a bool.
	/// </summary>
	private bool activationFocusOnLastPosition = true;

	private bool activationFocusOnPosition;

	/// <summary>
	/// Only read when activationFocusOnPosition is set. It holds either the raw Vector3 parameter
	/// or the controller's target position for an entity.
	/// </summary>
	private Vector3 activationPositionToFocus;

	/// <summary>
	/// Held from activation until GetCameraInitialTransformation makes it the focused entity and
	/// clears it.
	/// </summary>
	private IGalaxyEntityWithFocus activationGalaxyEntityToFocus;

	/// <summary>
	/// Zoom step applied on activation. It is the current step for a Vector3 target and the last
	/// step (ZoomStepsCount - 1) for an entity target.
	/// </summary>
	private int activationZoomStep;

	private IGalaxyEntityWithFocus focusedGalaxyEntity;

	/// <summary>
	/// Set by ZoomInOnNode and read by RestoreZoom. It is cleared when focus leaves the linked
	/// entity, and on Unload.
	/// </summary>
	private bool hasZoomBeenForced;

	private IGalaxyEntityWithFocus forcedZoomLinkedGalaxyEntity;

	public override ICameraController CameraController
	{
		get
		{
			return this.cameraController;
		}
	}

	public bool HasZoomBeenForced
	{
		get
		{
			return this.hasZoomBeenForced;
		}
	}

	public override string AssociatedLayerName
	{
		get
		{
			// Maps the zoom step to a layer name. For example, step 2 with three names returns the
			// third name. An out-of-range step or a missing controller falls back to the base
			// name.
			if (this.cameraController != null && this.cameraController.ZoomStepCurrent >= 0 && this.cameraController.ZoomStepCurrent < this.cameraController.LayerDescriptorNamesByZoomIndex.Length)
			{
				return this.cameraController.LayerDescriptorNamesByZoomIndex[this.cameraController.ZoomStepCurrent];
			}
			return base.AssociatedLayerName;
		}
	}

	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active)
		{
            // Resets the activation choices so that a previous activation's target does not carry
            // into this one.
            this.activationFocusOnLastPosition = true;
            this.activationFocusOnPosition = false;
            this.activationGalaxyEntityToFocus = null;
            // Parameter 0 is an optional bool for resuming the last position. Parameter 1 is an
            // optional Vector3, focusable entity or GameNode. For example, (false, somePosition)
            // keeps the current zoom step and frames that position.
            if (parameters.Length >= 1)
            {
                if (parameters[0] is bool)
                {
                    this.activationFocusOnLastPosition = (bool)parameters[0];
                }
                if (parameters.Length >= 2)
                {
                    if (parameters[1] is Vector3)
                    {
                        this.activationPositionToFocus = (Vector3)parameters[1];
                        this.activationFocusOnPosition = true;
                        if (this.cameraController != null)
                        {
                            this.activationZoomStep = this.cameraController.ZoomStepCurrent;
                        }
                    }
                    else if (parameters[1] is IGalaxyEntityWithFocus)
                    {
                        this.activationGalaxyEntityToFocus = (IGalaxyEntityWithFocus)parameters[1];
                    }
                    else if (parameters[1] is GameNode)
                    {
                        // A GameNode is resolved by GUID to its view object through the factory
                        // service. If no object is registered, or the object lacks the component,
                        // nothing is focused.
                        GameNode gameNode = (GameNode)parameters[1];
                        IGalaxyEntityFactoryService service = Services.GetService<IGalaxyEntityFactoryService>();
                        View.AssertNotNull(service);
                        GameObject gameObject = null;
                        if (service.TryGetValue(gameNode.GUID, out gameObject))
                        {
                            this.activationGalaxyEntityToFocus = gameObject.GetComponent<IGalaxyEntityWithFocus>();
                        }
                    }
                }
            }
            if (this.activationGalaxyEntityToFocus != null)
            {
                // The entity's raw position is only a fallback for when there is no controller.
                // With a controller, its target position replaces the raw position and the zoom
                // goes to the last step.
                this.activationPositionToFocus = this.activationGalaxyEntityToFocus.Position;
                if (this.cameraController != null)
                {
                    this.activationPositionToFocus = this.cameraController.GetTargetPositionFromGalaxyEntity(this.activationGalaxyEntityToFocus);
                    this.activationZoomStep = this.cameraController.ZoomStepsCount - 1;
                }
                this.activationFocusOnPosition = true;
            }
            // Zoom is set here only when not resuming the last position. An activation with no
            // target also goes to the last step.
            if (!this.activationFocusOnLastPosition)
            {
                if (this.activationFocusOnPosition)
                {
                    this.cameraController.SetZoomStep(this.activationZoomStep, true);
                }
                else
                {
                    this.cameraController.SetZoomStep(this.cameraController.ZoomStepsCount - 1, true);
                }
            }
        }
	}

	public override void Focus(bool focused)
	{
        base.Focus(focused);
        if (this.cameraController != null)
        {
            // Disabling the controller component stops Unity from calling its update methods while
            // this level is unfocused.
            this.cameraController.enabled = focused;
        }
        ICursorService service = Services.GetService<ICursorService>();
        if (service != null)
        {
            if (focused)
            {
                service.ChangeCursor(typeof(GalaxyCursor), new object[0]);
            }
            else
            {
                service.ResetCursorToNull();
            }
        }
        // Losing focus clears the focused entity, and SetFocusedGalaxyEntity ends the focus on the
        // previous one.
        if (!focused)
        {
            this.SetFocusedGalaxyEntity(null);
        }
	}

	public override void Reset()
	{
        base.Reset();
        if (this.cameraController != null)
        {
            this.cameraController.ResetController();
        }
	}

	public void RestoreZoom()
	{
        // Only undoes a zoom forced by ZoomInOnNode. The flag itself stays set until focus leaves
        // the linked node.
        if (this.hasZoomBeenForced && this.cameraController != null)
        {
            this.cameraController.RestoreLastCameraParameters();
        }
	}

	public void ZoomInOnNode(GalaxyNode galaxyNode)
	{
        Vector3 targetPositionFromGalaxyEntity = this.cameraController.GetTargetPositionFromGalaxyEntity(galaxyNode);
        // Forces the last zoom step on the node's target position. It links the node so that the
        // forced state is dropped once focus moves away from it.
        this.cameraController.ForceZoomingOnPosition(this.cameraController.ZoomStepsCount - 1, targetPositionFromGalaxyEntity);
        this.hasZoomBeenForced = true;
        this.forcedZoomLinkedGalaxyEntity = galaxyNode;
	}

	public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
        position = Vector3.zero;
        rotation = Quaternion.identity;
        fieldOfView = base.VerticalFieldOfView;
        if (this.cameraController == null)
        {
            return;
        }
        // Resuming the last position takes priority over an explicit target, which takes priority
        // over snapping to the transform nearest the camera's current position.
        if (this.activationFocusOnLastPosition)
        {
            this.cameraController.GetCameraInitialTransformation(out position, out rotation, out fieldOfView);
        }
        else if (this.activationFocusOnPosition)
        {
            this.cameraController.GetCameraTransformationFromTarget(this.activationPositionToFocus, cameraReference, out position, out rotation, out fieldOfView, true);
        }
        else
        {
            this.cameraController.GetCameraNearestTransformationFromCurrentPosition(cameraReference.transform.position, cameraReference, out position, out rotation, out fieldOfView, true);
        }
        // The pending entity is focused only after the start transform is computed. It is then
        // cleared so that a later call does not refocus it.
        if (this.activationGalaxyEntityToFocus != null)
        {
            this.SetFocusedGalaxyEntity(this.activationGalaxyEntityToFocus);
            this.activationGalaxyEntityToFocus = null;
        }
	}

	public void CenterOnObject(Transform target, float dampingDuration)
	{
        this.CenterOnPoint(target.position, dampingDuration);
	}

	public void CenterOnPoint(Vector3 point, float dampingDuration)
	{
        this.cameraController.CenterOnPoint(point, dampingDuration);
	}

	public override void OnGalaxyViewFocus(GalaxyView view)
	{
        base.OnGalaxyViewFocus(view);
        // Both the drag radius scale and the candidate list are recomputed from the current game's
        // galaxy every time the view gains focus.
        this.ResetCameraDragRadiusScaleFactor();
        this.ResetEntitiesThatCanBeFocused();
	}

	public override void Unload()
	{
        base.Unload();
        // Clearing the forced zoom state here means RestoreZoom does nothing after an unload.
        this.galaxyEntitiesThatCanBeFocused.Clear();
        this.focusedGalaxyEntity = null;
        this.hasZoomBeenForced = false;
        this.forcedZoomLinkedGalaxyEntity = null;
	}

	protected override void Awake()
	{
        base.Awake();
        this.cameraController = base.GetComponent<GalaxyViewCameraController>();
	}

	protected override void Update()
	{
        base.Update();
        if (!base.IsFocused)
        {
            return;
        }
        if (this.cameraController != null)
        {
            // The controller picks one entity, or null, from the candidates each frame, and the
            // result replaces the current focus.
            IGalaxyEntityWithFocus galaxyEntityToFocus = this.cameraController.GetGalaxyEntityToFocus(this.galaxyEntitiesThatCanBeFocused);
            this.SetFocusedGalaxyEntity(galaxyEntityToFocus);
        }
	}

	protected override void GalaxyView_GalaxyViewTechniqueChange(object sender, GalaxyViewTechniqueChangeEventArgs e)
	{
		if (base.IsFocused && this.cameraController != null)
		{
            this.cameraController.OnGalaxyViewTechniqueChanged();
		}
	}

	private void SetFocusedGalaxyEntity(IGalaxyEntityWithFocus galaxyEntity)
	{
        // A non-null entity is ignored while the controller refuses focus. Null skips that check,
        // so focus can still be cleared.
        if (galaxyEntity != null)
        {
            if (this.cameraController == null || !this.cameraController.CanFocusGalaxyEntity())
            {
                return;
            }
        }
        // The galaxy view is told on every call, even when the entity is unchanged. The callbacks
        // below run only when the entity changes.
        if (this.galaxyView != null)
        {
            this.galaxyView.SetFocusedGalaxyEntity(galaxyEntity);
        }
        if (this.focusedGalaxyEntity == galaxyEntity)
        {
            return;
        }
        // Without the player service or an Empire, the stored entity and the callbacks are left
        // untouched.
        IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
        if (service == null)
        {
            return;
        }
        Empire empire = service.ActivePlayerController.Empire as Empire;
        if (empire == null)
        {
            return;
        }
        if (this.focusedGalaxyEntity != null)
        {
            // OnFocusEnd is sent only when the active empire can focus the entity, which mirrors
            // the check before OnFocusStart.
            if (this.focusedGalaxyEntity.CanBeFocused(empire))
            {
                this.focusedGalaxyEntity.OnFocusEnd();
            }
            // Moving focus off the node targeted by ZoomInOnNode drops the forced zoom.
            if (this.hasZoomBeenForced && this.forcedZoomLinkedGalaxyEntity == this.focusedGalaxyEntity)
            {
                this.hasZoomBeenForced = false;
                this.forcedZoomLinkedGalaxyEntity = null;
            }
        }
        this.focusedGalaxyEntity = galaxyEntity;
        if (this.focusedGalaxyEntity != null && this.focusedGalaxyEntity.CanBeFocused(empire))
        {
            this.focusedGalaxyEntity.OnFocusStart();
        }
	}

	private void ResetCameraDragRadiusScaleFactor()
	{
		if (this.cameraController != null)
		{
			IGameService service = Services.GetService<IGameService>();
			if (service != null)
			{
				Galaxy galaxy = (service.Game as global::Game).Galaxy;
				if (galaxy != null)
				{
					// Drag radius scales with the larger horizontal axis of the galaxy. For
					// example, a scale of (2, 1, 3) gives 3, and the y axis is ignored.
					float scaleFactor = Mathf.Max(galaxy.Scale.x, galaxy.Scale.z);
					this.cameraController.SetDragRadiusScaleFactor(scaleFactor);
				}
			}
		}
	}

	private void ResetEntitiesThatCanBeFocused()
	{
		this.galaxyEntitiesThatCanBeFocused.Clear();
		// Cleared directly, so no OnFocusEnd is sent to the old entity.
		this.focusedGalaxyEntity = null;
		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		View.AssertNotNull(galaxyEntityFactoryService);
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			Galaxy galaxy = (gameService.Game as global::Game).Galaxy;
			// Only nodes with a registered view object that carries a focusable component become
			// candidates.
			for (int i = 0; i < galaxy.GameNodes.Length; i++)
			{
				GameObject gameObject = null;
				if (!galaxyEntityFactoryService.TryGetValue(galaxy.GameNodes[i].GUID, out gameObject))
				{
					continue;
				}
				IGalaxyEntityWithFocus component = gameObject.GetComponent<IGalaxyEntityWithFocus>();
				if (component != null)
				{
					this.galaxyEntitiesThatCanBeFocused.Add(component);
				}
			}
		}
	}
}
