/*
 * Runs the ground battle level. On activation it decodes the GalaxyGroundBattle, looks up the
 * defending star system's view objects, binds them to the GroundBattleCameraController, and picks
 * a discovery sequence definition. When a definition exists, BeginTransition prepares and prewarms
 * the discovery renderer and Focus starts playback. Renderer events then show the battle viewer
 * and toggle the scan view. Without a definition, Focus waits until this level is current and
 * shows the viewer directly. Deactivation resets the renderer, detaches the handlers and clears
 * the per-battle state, with flags recording which steps ran so that each is undone only if it
 * happened.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Input;

public class GalaxyViewLevel_GroundBattle : GalaxyViewLevel
{
	private GroundBattleCameraController cameraController;

	/// <summary>
	/// Null for special nodes, or when no matching ground battle sequence exists. That null selects
	/// the no-animation path in Focus and in GetCameraInitialTransformation.
	/// </summary>
	private SystemDiscoverySequenceDefinition sequenceDefinition;

	private GalaxyNode galaxyNode;

	private GalaxyStarSystem starSystem;

	/// <summary>
	/// True while OnSequenceEnd and OnDiscoveryEvent are subscribed on the discovery renderer. It
	/// guards both subscribing and unsubscribing, so the handlers are added at most once.
	/// </summary>
	private bool discoveryRendererOnSequenceEndRegistered;

	/// <summary>
	/// Set when event 1, sequence end or LaunchViewerAsync calls DisplayViewer, so the first two
	/// paths do not call it again.
	/// </summary>
	private bool viewerHasBeenLaunched;

	private bool discoveryAnimationPrepared;

	private bool discoveryAnimationLaunched;

	/// <summary>
	/// Makes the teardown branch run only after a matching activation.
	/// </summary>
	private bool hasBeenActivated;

	public GalaxyGroundBattle GalaxyGroundBattle { get; private set; }

	public GalaxyStarSystem StarSystem
	{
		get
		{
			return this.starSystem;
		}
	}

	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active)
		{
            // Parameters may arrive wrapped in a single object array. Unwrapping it lets
            // DecodeParameters read the battle from index 0 either way.
            if (parameters[0] is object[])
            {
                parameters = (object[])parameters[0];
            }
            this.DecodeParameters(parameters);
            this.viewerHasBeenLaunched = false;
            GroundBattle groundBattle = this.GalaxyGroundBattle.GameEntity as GroundBattle;
            StarSystemNode starSystemNode = groundBattle.DefenderNode;
            if (starSystemNode != null)
            {
                IGalaxyEntityFactoryService service = Services.GetService<IGalaxyEntityFactoryService>();
                View.AssertNotNull(service);
                GameObject gameObject = null;
                if (service.TryGetValue(groundBattle.DefenderNode.GUID, out gameObject))
                {
                    this.galaxyNode = gameObject.GetComponent<GalaxyNode>();
                    this.starSystem = gameObject.GetComponent<GalaxyStarSystem>();
                }
                if (this.cameraController != null)
                {
                    if (active)
                    {
                        this.cameraController.BindStarSystem(this.starSystem);
                        this.cameraController.SetGalaxyViewLevel_GroundBattle(this);
                    }
                    else
                    {
                        this.cameraController.BindStarSystem(null);
                        this.cameraController.SetGalaxyViewLevel_GroundBattle(null);
                    }
                }
                // A sequence is chosen only when there is a defender node, so a battle without one
                // has no discovery animation.
                this.sequenceDefinition = this.ExtractSequenceDefinition(starSystemNode);
            }
            this.hasBeenActivated = true;
        }
        else if (this.hasBeenActivated)
        {
            this.hasBeenActivated = false;
            // The renderer is reset only if this level prepared or launched a sequence on it.
            if (this.discoveryAnimationLaunched || this.discoveryAnimationPrepared)
            {
                IDiscoveryRendererService rendererToReset = Services.GetService<IDiscoveryRendererService>();
                if (rendererToReset != null)
                {
                    rendererToReset.Reset();
                }
            }
            if (this.discoveryRendererOnSequenceEndRegistered)
            {
                IDiscoveryRendererService rendererToDetach = Services.GetService<IDiscoveryRendererService>();
                if (rendererToDetach != null)
                {
                    rendererToDetach.OnSequenceEnd -= new DiscoveryRendererServiceOnSequenceEnd(this.OnSequenceEnd);
                    rendererToDetach.OnEvent -= new DiscoveryRendererServiceOnEvent(this.OnDiscoveryEvent);
                }
                this.discoveryRendererOnSequenceEndRegistered = false;
            }
            this.galaxyNode = null;
            this.GalaxyGroundBattle = null;
            this.starSystem = null;
            this.sequenceDefinition = null;
            this.discoveryAnimationLaunched = false;
            this.discoveryAnimationPrepared = false;
            if (this.cameraController != null)
            {
                this.cameraController.BindStarSystem(null);
                this.cameraController.SetGalaxyViewLevel_GroundBattle(null);
            }
            // Undoes the HideGalaxyForOptimization call made in Focus.
            Gui.ShowGalaxyForOptimization();
        }
	}

	public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		if (this.sequenceDefinition != null)
		{
            // The camera starts at the definition's offset from the node. For example, an offset
            // of (0, 10, -5) on a node at (100, 0, 50) gives (100, 10, 45).
            position = this.sequenceDefinition.GalaxyCameraPosition + this.galaxyNode.transform.position;
            rotation = Quaternion.Euler(this.sequenceDefinition.GalaxyCameraEulerAngles);
            fieldOfView = base.VerticalFieldOfView;
        }
		else
		{
            // With no sequence, the current camera is kept exactly as it is.
            position = cameraReference.transform.position;
            rotation = cameraReference.transform.rotation;
            fieldOfView = cameraReference.fieldOfView;
        }
	}

	public override void Focus(bool focused)
	{
        base.Focus(focused);
        ICursorService service = Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
        if (service != null)
        {
            if (focused)
            {
                Gui.HideGalaxyForOptimization();
                service.ChangeCursor(typeof(GroundBattleCursor), new object[0]);
                if (this.sequenceDefinition != null)
                {
                    // With a sequence, playback drives the viewer through renderer events.
                    // Otherwise the viewer is launched once this level becomes current.
                    this.StartDiscoveryAnimationIFN();
                }
                else
                {
                    base.StartCoroutine(this.LaunchViewerAsync());
                }
            }
            else
            {
                service.ResetCursorToNull();
            }
        }
	}

	public override void BeginTransition(GalaxyViewLevel from, GalaxyViewLevel to, float transitionDuration)
	{
        base.BeginTransition(from, to, transitionDuration);
        
		if (to == this)
		{
			// Preparing during the transition into this level lets the renderer prewarm before
			// Focus starts playback.
			this.PrepareDiscoveryAnimationIFN(true);
		}
	}

	public bool HandleInput(StaticString inputAction)
	{
		// Only right click and exit are handled, and both are reported as handled even when no
		// sequence is registered.
		if (!(inputAction == InputAction.RightClick))
		{
			if (!(inputAction == InputAction.Exit))
			{
				return false;
			}
		}
        // Skips a running sequence: the renderer is reset, handlers are detached,
        // DisplayViewer(false) is called and the scan view is turned off.
        if (this.discoveryRendererOnSequenceEndRegistered)
        {
            this.UnregisterOnSequenceEventIFN(true, null);
            this.GalaxyGroundBattle.DisplayViewer(false);
            this.DisableScanView();
        }
        return true;
	}

	protected override void Update()
	{
        base.Update();
        if (!base.IsFocused)
        {
            return;
        }
	}

	protected override void Awake()
	{
        base.Awake();
        this.cameraController = base.GetComponent<GroundBattleCameraController>();
        // The controller's field of view is copied from the level's vertical field of view.
        this.cameraController.FieldOfView = base.VerticalFieldOfView;
	}

	private void OnSequenceEnd()
	{
        // Resets the renderer and detaches the handlers first, so that later renderer events do
        // not reach this level.
        this.UnregisterOnSequenceEventIFN(true, null);
        if (!this.viewerHasBeenLaunched)
        {
            this.GalaxyGroundBattle.DisplayViewer(false);
            this.viewerHasBeenLaunched = true;
        }
        this.DisableScanView();
	}

	private void PrepareDiscoveryAnimationIFN(bool preWarmIFN = true)
	{
		if (this.discoveryAnimationPrepared)
		{
			return;
		}
        if (this.sequenceDefinition == null)
        {
            return;
        }
        // Marked as prepared before the service calls, so repeated transitions do not set up the
        // renderer twice. The setup uses the battle's defender empire.
        this.discoveryAnimationPrepared = true;
        IDiscoveryRendererService service = Cyrotor.Unity.Framework.Services.GetService<IDiscoveryRendererService>();
        View.AssertNotNull(service);
        service.SetupGroundBattleStatusForSystem(this.StarSystem, this.sequenceDefinition, this.GalaxyGroundBattle.GroundBattle.DefenderEmpire);
        if (preWarmIFN)
        {
            service.StartWarmingDiscoverySequence();
        }
	}

	private void StartDiscoveryAnimationIFN()
	{
		if (this.sequenceDefinition == null)
		{
			return;
		}
        // Passes false, so no prewarm is started here when BeginTransition has not already
        // prepared the sequence.
        this.PrepareDiscoveryAnimationIFN(false);
        if (!this.discoveryAnimationLaunched)
        {
            this.discoveryAnimationLaunched = true;
            IDiscoveryRendererService service = Cyrotor.Unity.Framework.Services.GetService<IDiscoveryRendererService>();
            if (service != null)
            {
                this.RegisterOnSequenceEventIFN(service);
                service.StartPlayingDiscoverySequence(false);
            }
        }
        // The scan view is off when playback starts. Event 2 turns it on, and sequence end turns
        // it off again.
        this.DisableScanView();
	}

	private void OnDiscoveryEvent(int eventIndex, int paramIndex)
	{
        // Event 1 shows the viewer once, event 2 turns on the scan view, and other events are
        // ignored.
        if (eventIndex != 1)
        {
            if (eventIndex == 2)
            {
                this.EnableScanView();
            }
        }
        else if (!this.viewerHasBeenLaunched)
        {
            this.GalaxyGroundBattle.DisplayViewer(true);
            this.viewerHasBeenLaunched = true;
        }
	}

	private void EnableScanView()
	{
		IViewService service = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		if (service != null)
		{
			service.ForceScanViewStatus(true);
		}
	}

	private void DisableScanView()
	{
		IViewService service = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		if (service != null)
		{
			service.ForceScanViewStatus(false);
		}
	}

	private void DecodeParameters(object[] parameters)
	{
        if (parameters.Length >= 1)
        {
            // A value of the wrong type leaves GalaxyGroundBattle null through the as cast.
            this.GalaxyGroundBattle = (parameters[0] as GalaxyGroundBattle);
        }
	}

	private SystemDiscoverySequenceDefinition ExtractSequenceDefinition(StarSystemNode starSystemNode)
	{
        // Special nodes never get a discovery sequence.
        if (starSystemNode is SpecialNode)
        {
            return null;
        }
        IDatabase<SystemDiscoverySequenceDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<SystemDiscoverySequenceDefinition>(false);
        if (database != null)
        {
            SystemDiscoverySequenceDefinition[] values = database.GetValues();
            for (int i = 0; i < values.Length; i++)
            {
                // Returns the first ground battle definition, in database order, that has exactly
                // one planet transformation. If none matches, the result is null.
                if (values[i].Category == SystemDiscoverySequenceDefinition.CategoryGroundBattle && values[i].PlanetTransformations.Count == 1)
                {
                    return values[i];
                }
            }
        }
        return null;
	}

	private void RegisterOnSequenceEventIFN(IDiscoveryRendererService discoveryRendererService = null)
	{
		if (!this.discoveryRendererOnSequenceEndRegistered)
		{
			if (discoveryRendererService == null)
			{
				discoveryRendererService = Cyrotor.Unity.Framework.Services.GetService<IDiscoveryRendererService>();
			}
			if (discoveryRendererService != null)
			{
				discoveryRendererService.OnSequenceEnd += new DiscoveryRendererServiceOnSequenceEnd(this.OnSequenceEnd);
				discoveryRendererService.OnEvent += new DiscoveryRendererServiceOnEvent(this.OnDiscoveryEvent);
				this.discoveryRendererOnSequenceEndRegistered = true;
			}
		}
	}

	private void UnregisterOnSequenceEventIFN(bool resetDiscoveryRendererService, IDiscoveryRendererService discoveryRendererService = null)
	{
		if (discoveryRendererService == null)
		{
			discoveryRendererService = Cyrotor.Unity.Framework.Services.GetService<IDiscoveryRendererService>();
		}
		// The reset does not depend on registration, so a caller can stop a sequence even when the
		// handlers are not attached.
		if (resetDiscoveryRendererService)
		{
			discoveryRendererService.Reset();
		}
		if (this.discoveryRendererOnSequenceEndRegistered)
		{
			discoveryRendererService.OnSequenceEnd -= new DiscoveryRendererServiceOnSequenceEnd(this.OnSequenceEnd);
			discoveryRendererService.OnEvent -= new DiscoveryRendererServiceOnEvent(this.OnDiscoveryEvent);
			this.discoveryRendererOnSequenceEndRegistered = false;
		}
	}

	private IEnumerator LaunchViewerAsync()
	{
		// Waits one frame at a time until the galaxy view reports this level as current, then
		// shows the viewer.
		while (this.galaxyView.GalaxyViewLevelCurrent != this)
		{
			yield return null;
		}
        this.GalaxyGroundBattle.DisplayViewer(true);
        this.viewerHasBeenLaunched = true;
        yield break;
	}
}
