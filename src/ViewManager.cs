using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The game's view manager: it registers the view service and the repository of the docking slots
/// the galaxy view shows. While a game is on, the current view is
/// the galaxy view, seen from a plain level; the scan view is switched on and off over it, and each switch is told to the
/// listeners of ScanViewSwitched. Its camera (which draws nothing) looks through the controller of the
/// galaxy view's current level.
/// </summary>
public class ViewManager : Manager, IViewService, ICameraService
{
	public event EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

	public MonoBehaviour CurrentView { get; private set; }

	public bool InScanViewMode { get; private set; }

	public Camera Camera { get; private set; }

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
			galaxyViewLevelObject.AddComponent<GalaxyViewLevel>();
			galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel));
			// Its technique draws nothing; its ancillaries hold the primitives and the hacking operations' renderers.
			galaxyViewObject.AddComponent<GalaxyViewPrimitivesRenderer>();
			galaxyViewObject.AddComponent<HackingOperationRenderer>();
			galaxyView.CurrentGalaxyViewTechnique = galaxyViewObject.AddComponent<GalaxyViewTechnique>();
			galaxyView.CurrentGalaxyViewTechnique.StartCoroutine(galaxyView.CurrentGalaxyViewTechnique.Load());
		}
		else if (e.Action == GameChangeAction.Releasing && this.CurrentView != null)
		{
			this.ForceScanViewStatus(false);
			((GalaxyView)this.CurrentView).CurrentGalaxyViewTechnique.Unload();
			UnityEngine.Object.Destroy(this.CurrentView.gameObject);
			this.CurrentView = null;
		}
	}
}
