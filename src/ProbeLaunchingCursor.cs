/*
 * Galaxy cursor mode in which the player aims and launches probes from a fleet in orbit.
 * Activation takes the origin fleet as its first parameter, reads the star system it orbits and
 * creates a preview in the probe launching renderer. LateUpdate then moves the preview toward the
 * mouse every frame. A left click posts a launch-probe action toward the mouse and rebuilds the
 * preview while enough probes remain. A right click, a teleport of the fleet or a low probe count
 * leaves through SwitchToGalaxyCursor, and deactivation releases the preview and unhooks the
 * fleet.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class ProbeLaunchingCursor : GalaxyCursor
{
	/// <summary>
	/// Weak references to the camera and renderer services, fetched on activation; the camera one
	/// is cleared on deactivation.
	/// </summary>
	private Cyrotor.WeakReference<ICameraService> cameraService;

	private Cyrotor.WeakReference<ProbeLaunchingRenderer> probeLaunchingRenderer;

	/// <summary>
	/// Origin star system position and status colour index, captured on activation and reused
	/// whenever the preview is recreated after a launch.
	/// </summary>
	private Vector3 originPosition;

	private int originStatusColorIndex;

	/// <summary>
	/// Current path preview; null when none exists, which LateUpdate and the click handler test
	/// before touching it.
	/// </summary>
	private ProbeLaunchingRenderer.ProbeLaunchingInstance probeLaunchingInstance;

    private GalaxyViewCameraController cameraController;

	public Fleet ProbeOriginFleet { get; private set; }

	public override bool HasUserInstructions
	{
		get
		{
			return true;
		}
	}

	public override string UserInstructions
	{
		get
		{
			return Gui.Localize("%UserIntructionCaptionProbeLaunchingTitle");
		}
	}

    #region life cycle

    /// <summary>
    /// Works only while a preview exists and the camera is still in galaxy view. It reads the
    /// empire's probe vision range, speed and base lifetime again each frame, so changes to them
    /// show in the preview.
    /// </summary>
    public override void LateUpdate()
    {
        base.LateUpdate();
        if (this.probeLaunchingInstance != null
            && this.cameraService.Target.CameraController is GalaxyViewCameraController)
        {
            float probeVisionRange = this.ProbeOriginFleet.Empire.GetPropertyValue(SimulationProperties.Empire.ProbeVisionRange);
            float probeSpeed = this.ProbeOriginFleet.Empire.GetPropertyValue(SimulationProperties.Empire.ProbeSpeed);
            float probeBaseLifetime = this.ProbeOriginFleet.Empire.GetPropertyValue(SimulationProperties.Empire.ProbeBaseLifetime);
            // The end point is the mouse projected onto the galaxy's world plane through the
            // current controller.
            Vector3 endPos = (this.cameraService.Target.CameraController as GalaxyViewCameraController).InterpolateMousePositionOnWorldPlane(Input.mousePosition);
            this.probeLaunchingInstance.EndPos = endPos;
            this.probeLaunchingInstance.Radius = probeVisionRange;
            this.probeLaunchingInstance.LifeTime = probeBaseLifetime;
            this.probeLaunchingInstance.Speed = probeSpeed;
        }
    }

    #endregion

    #region Validity check
    public override bool ValidateHighlight(CursorTarget cursorTarget)
    {
        return false;
    }

    public override bool ValidateSelection(CursorTarget cursorTarget)
    {
        return false;
    }
    #endregion

    /// <summary>
    /// If the fleet still exists and has a visible docking slot, it selects that slot through the
    /// cursor service and stops there. Otherwise it changes to the plain galaxy cursor, passing
    /// this cursor as the parameter.
    /// </summary>
    public void SwitchToGalaxyCursor()
    {
        if (this.ProbeOriginFleet != null
            && !this.ProbeOriginFleet.IsDestroyed)
        {
            IVisibleDockingSlotRepositoryService dockingSlotService = Services.GetService<IVisibleDockingSlotRepositoryService>();
            Gui.AssertNotNull(dockingSlotService);
            DockingSlotCursorTarget dockingSlotWithFleet = dockingSlotService.GetDockingSlotWithFleet(this.ProbeOriginFleet);
            if (dockingSlotWithFleet != null)
            {
                ICursorService cursorService = Services.GetService<ICursorService>();
                global::View.AssertNotNull(cursorService);
                cursorService.Select(dockingSlotWithFleet);
                return;
            }
        }
        CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
        {
            this
        });
    }

    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);
        if (activate)
        {
            // Subscribing to Teleported makes any jump of the fleet end probe mode; the handler is
            // removed again on deactivation.
            if (parameters.Length >= 1 && parameters[0] is Fleet)
            {
                this.ProbeOriginFleet = (parameters[0] as Fleet);
                this.ProbeOriginFleet.Teleported += new EventHandler(this.Fleet_Teleported);
            }

            this.cameraService = Services.GetServiceWeakRef<ICameraService>();
            Gui.Assert(this.cameraService.Target != null && this.cameraService.IsAlive);
            this.cameraController = this.cameraService.Target.CameraController as GalaxyViewCameraController;
            // Aiming needs the galaxy view's plane projection, so any other camera controller
            // hands control straight back to the galaxy cursor.
            if (this.cameraController == null)
            {
                CursorService.ChangeCursor(typeof(GalaxyCursor), new object[] { this });
                return;
            }
            this.probeLaunchingRenderer = Services.GetServiceWeakRef<ProbeLaunchingRenderer>();
            Gui.Assert(this.probeLaunchingRenderer.Target!= null && this.probeLaunchingRenderer.IsAlive);
            IGalaxyEntityFactoryService service = Services.GetService<IGalaxyEntityFactoryService>();
            GameObject gameObject;
            // The origin is the orbited star system's view node, looked up by GUID in the galaxy
            // entity factory; a fleet that is not in orbit gets no preview.
            if (this.ProbeOriginFleet.Position.IsInOrbit)
            {
                GameNode orbit = this.ProbeOriginFleet.Position.GetOrbit();
                if (!service.TryGetValue(orbit.GUID, out gameObject))
                {
                    Gui.LogError("GalaxyEntity(Star system) #{0} Not Found.", new object[]
                    {
                        orbit.GUID
                    });
                    // Returning here leaves probeLaunchingInstance null, so LateUpdate and clicks
                    // skip all preview work.
                    return;
                }
                GalaxyNode component = gameObject.GetComponent<GalaxyNode>();
                global::View.AssertNotNull(component);
                this.originPosition = component.Position;
                this.originStatusColorIndex = component.StatusColorIndex;
                float probeVisionRange = this.ProbeOriginFleet.Empire.GetPropertyValue(SimulationProperties.Empire.ProbeVisionRange);
                Vector3 pickPosition = this.cameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition);
                // The preview runs from the system to the mouse, uses the empire's vision range as
                // its radius, and takes the status colour index and grey.
                this.probeLaunchingInstance = this.probeLaunchingRenderer.Target.CreateProbeLaunchingInstance(this.originPosition, pickPosition, probeVisionRange, this.originStatusColorIndex, Color.grey);
                return;
            }
            else
            {
                Gui.LogError("Fleet has to be docked to launch a probe.");
            }
            return;
        }
        else
        {
            // Releases the preview with black, unhooks and forgets the fleet, and drops the camera
            // reference.
            if (this.probeLaunchingInstance != null)
            {
                this.probeLaunchingRenderer.Target.ReleaseProbeLaunchingInstance(this.probeLaunchingInstance, Color.black);
            }
            if (this.ProbeOriginFleet != null)
            {
                this.ProbeOriginFleet.Teleported -= new EventHandler(this.Fleet_Teleported);
                this.ProbeOriginFleet = null;
            }
            this.probeLaunchingInstance = null;
            this.cameraService = null;
            return;
        }
    }

    protected override void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
    {
        bool shouldExitCursor = false;
        if (mouseButton == MouseButton.Left)
        {
            // Clicks are ignored unless the camera is still in galaxy view; the pick itself uses
            // the controller cached at activation.
            if (this.cameraService.Target.CameraController is GalaxyViewCameraController)
            {
                Vector3 pickPosition = this.cameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition);
                // Only the direction is kept. For example, a fleet at (0,0,0) and the mouse at
                // (3,0,4) give (0.6,0,0.8), and the distance is dropped.
                Vector3 normalized = (pickPosition - (Vector3)this.ProbeOriginFleet.GalaxyPosition).normalized;
                EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(LaunchProbeFleetAction.ActionDefinitionReference);
                global::View.AssertNotNull(entityActionDefinition);
                EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(this.ProbeOriginFleet, new object[]
				{
					normalized
				});
                // The order is posted only if a context was built and the action can run for this
                // fleet. The probe count below is taken in either case.
                if (entityActionContext != null && entityActionDefinition.CanBeExecuted(this.ProbeOriginFleet, entityActionContext, null, null))
                {
                    IAudioService audioService = Services.GetService<IAudioService>();
                    global::View.AssertNotNull(audioService);
                    audioService.Post2DEvent(1988358484u);
                    IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
                    global::View.AssertNotNull(playerControllerService);
                    Order order = new OrderEntityAction(this.ProbeOriginFleet.Empire.Index, entityActionDefinition, this.ProbeOriginFleet, entityActionContext);
                    playerControllerService.ActivePlayerController.PostOrder(order);
                }
                DepartmentOfTheTreasury agency = this.ProbeOriginFleet.Empire.GetAgency<DepartmentOfTheTreasury>();
                global::View.AssertNotNull(agency);
                float probeCount = 0f;
                // Adds up floored probe stock over every ship, the hero included. For example,
                // stocks 1.7 and 0.4 floor to 1 and 0, a total of 1, which exits probe mode.
                foreach (Ship current in this.ProbeOriginFleet.ShipsIncludingHero)
                {
                    float shipProbeStock;
                    if (agency.TryGetResourceStockValue(current, DepartmentOfTheTreasury.Resources.ShipProbe, out shipProbeStock, true))
                    {
                        probeCount += Mathf.Floor(shipProbeStock);
                    }
                }
                shouldExitCursor = (Math.Abs(probeCount) <= 1f);
                // The preview is released with white and recreated at the current mouse position
                // only if the cursor stays in probe mode.
                if (this.probeLaunchingInstance != null)
                {
                    this.probeLaunchingRenderer.Target.ReleaseProbeLaunchingInstance(this.probeLaunchingInstance, Color.white);
                    this.probeLaunchingInstance = null;
                    if (!shouldExitCursor)
                    {
                        InstanciateProbLaunchingInstance();
                    }
                }
            }
        }
        else if (mouseButton == MouseButton.Right)
        {
            shouldExitCursor = true;
        }
        if (shouldExitCursor)
        {
            this.SwitchToGalaxyCursor();
        }
    }

    /// <summary>
    /// Rebuilds the preview the way activation does, but from the stored origin position and colour
    /// index instead of looking the star system up again.
    /// </summary>
    private void InstanciateProbLaunchingInstance()
	{
		float probeVisionRange = this.ProbeOriginFleet.Empire.GetPropertyValue(SimulationProperties.Empire.ProbeVisionRange);
		Vector3 pickPosition = (this.cameraService.Target.CameraController as GalaxyViewCameraController).InterpolateMousePositionOnWorldPlane(Input.mousePosition);
		this.probeLaunchingInstance = this.probeLaunchingRenderer.Target.CreateProbeLaunchingInstance(this.originPosition, pickPosition, probeVisionRange, this.originStatusColorIndex, Color.grey);
	}

	private void Fleet_Teleported(object sender, EventArgs e)
	{
		this.SwitchToGalaxyCursor();
	}
}
