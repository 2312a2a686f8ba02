using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The game's view manager: it registers the view service, the repository of the docking slots
/// the galaxy view shows and the factory of the galaxy's entities. While a game is on, the current view is
/// the galaxy view, seen from the overview level; the scan view is switched on and off over it, and each switch is told to the
/// listeners of ScanViewSwitched. Its camera (which draws nothing) looks through the controller of the
/// galaxy view's current level.
/// </summary>
public class ViewManager : Manager, IViewService, ICameraService
{
	public event EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

	public MonoBehaviour CurrentView { get; private set; }

	public bool InScanViewMode { get; private set; }

	public Camera Camera { get; private set; }

	private GalaxyEntityFactory galaxyEntityFactory;

	private bool galaxyEntitiesPending;

	private PathRenderer pathRenderer;

	public ICameraController CameraController
	{
		get
		{
			GalaxyView galaxyView = this.CurrentView as GalaxyView;
			return (galaxyView != null && galaxyView.GalaxyViewLevelCurrent != null) ? galaxyView.GalaxyViewLevelCurrent.CameraController : null;
		}
	}

	// The scan view is shown over the galaxy view, once a change of its view level is over.
	public bool CanToggleScanView
	{
		get
		{
			GalaxyView galaxyView = this.CurrentView as GalaxyView;
			return galaxyView != null && (galaxyView.GalaxyViewLevelTransitionCurrent == null || !galaxyView.GalaxyViewLevelTransitionCurrent.IsRunning);
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IViewService>(this);
		Services.AddService<Cyrotor.Unity.View.IViewService>(this);
		Services.AddService<IVisibleDockingSlotRepositoryService>(new VisibleDockingSlotRepositoryService());
		// The galaxy's own entities: their objects, the visible fleets and hangars (the renderers they use are the galaxy view technique's).
		this.galaxyEntityFactory = new GalaxyEntityFactory();
		Services.AddService<IGalaxyEntityFactoryService>(this.galaxyEntityFactory);
		Services.AddService<IGalaxyEntityCullingService>(this.galaxyEntityFactory);
		Services.AddService<IGalaxyPositioningService>(this.galaxyEntityFactory);
		Services.AddService<IGalaxyEntityMappingService>(new GalaxyEntityMappingService());
		Services.AddService<IVisibleGalaxyFleetRepositoryService>(new VisibleGalaxyFleetRepositoryService());
		Services.AddService<IVisibleGalaxyHangarRepositoryService>(new VisibleGalaxyHangarRepositoryService());
		// The galaxy view technique's path renderer computes the fleets' trajectories (it draws nothing).
		GameObject pathRendererObject = new GameObject("PathRenderer");
		pathRendererObject.transform.parent = this.transform;
		this.pathRenderer = pathRendererObject.AddComponent<PathRenderer>();
		GalaxyEntityFactory.FillPlaceholders(this.pathRenderer);
		yield return this.pathRenderer.BindServices(Services.ServiceContainer);
		GameObject cameraObject = new GameObject("Camera");
		cameraObject.transform.parent = this.transform;
		this.Camera = cameraObject.AddComponent<Camera>();
		Services.AddService<ICameraService>(this);
		yield return base.BindService<IGameService>(delegate(IGameService service)
		{
			service.GameChange += this.GameService_GameChange;
		});
	}

	// The scan view can always be left.
	public bool OnScanViewToggle()
	{
		if (!this.InScanViewMode && !this.CanToggleScanView)
		{
			return false;
		}
		this.ForceScanViewStatus(!this.InScanViewMode);
		return true;
	}

	public void ForceScanViewStatus(bool scanViewStatus)
	{
		if (this.InScanViewMode == scanViewStatus)
		{
			return;
		}
		this.InScanViewMode = scanViewStatus;
		if (this.ScanViewSwitched != null)
		{
			this.ScanViewSwitched(this, new ScanViewSwitchedEventArgs(scanViewStatus));
		}
	}

	// The frame after a game is created, once its player is known, the galaxy shows its entities and is seen from the overview.
	private void Update()
	{
		GalaxyView galaxyView = this.CurrentView as GalaxyView;
		if (this.galaxyEntitiesPending && galaxyView != null)
		{
			this.galaxyEntitiesPending = false;
			if (!this.pathRenderer.Loaded)
			{
				this.StartCoroutine(this.pathRenderer.Load());
			}

			this.galaxyEntityFactory.Load(galaxyView.transform);
			galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview));
		}
	}

	// The engine destroys the scene when the application quits: the galaxy goes as when its game is released.
	private void OnApplicationQuit()
	{
		this.GameService_GameChange(this, new GameChangeEventArgs(GameChangeAction.Releasing, null));
	}

	private void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		if (e.Action == GameChangeAction.GameCreated && this.CurrentView == null)
		{
			GameObject galaxyViewObject = new GameObject("GalaxyView");
			galaxyViewObject.transform.parent = this.transform;
			GalaxyView galaxyView = galaxyViewObject.AddComponent<GalaxyView>();
			this.CurrentView = galaxyView;
			// The galaxy is seen from a plain level with the galaxy camera controller.
			GameObject galaxyViewLevelObject = new GameObject("GalaxyViewLevel");
			galaxyViewLevelObject.transform.parent = galaxyViewObject.transform;
			galaxyViewLevelObject.AddComponent<GalaxyViewCameraController>();
			galaxyViewLevelObject.AddComponent<GalaxyViewLevel_GalaxyOverview>();
			// The levels of a star system, of a planet and of a system's discovery.
			galaxyViewLevelObject.AddComponent<GalaxyViewLevel_SystemManagement>();
			galaxyViewLevelObject.AddComponent<GalaxyViewLevel_PlanetOverview>();
			galaxyViewLevelObject.AddComponent<GalaxyViewLevel_SystemDiscovery>();
			this.galaxyEntitiesPending = true;
			// Its technique draws nothing; its ancillaries hold the primitives', the hacking operations' and the probe launch's renderers.
			galaxyViewObject.AddComponent<GalaxyViewPrimitivesRenderer>();
			galaxyViewObject.AddComponent<HackingOperationRenderer>();
			galaxyViewObject.AddComponent<ProbeLaunchingRenderer>();
			galaxyView.CurrentGalaxyViewTechnique = galaxyViewObject.AddComponent<GalaxyViewTechnique>();
			Cyrotor.Coroutine.StartCoroutine(galaxyView.CurrentGalaxyViewTechnique.Load()).RunUntilIsFinished();
		}
		else if (e.Action == GameChangeAction.Releasing && this.CurrentView != null)
		{
			this.ForceScanViewStatus(false);
			this.galaxyEntitiesPending = false;
			this.galaxyEntityFactory.Unload();
			((GalaxyView)this.CurrentView).CurrentGalaxyViewTechnique.Unload();
			UnityEngine.Object.Destroy(this.CurrentView.gameObject);
			this.CurrentView = null;
		}
	}
}
