/*
 * Runs the shader evolution forward or in reverse to follow the view service's scan view mode.
 * Start waits frame by frame for the service, subscribes once and applies the current mode; each
 * switch event applies the new one. With inScanViewMeans0To1 true, scan view passes true to
 * StartOrReverse and leaving it passes false.
 */
#region

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

using System.Collections;

using UnityEngine;

#endregion

public class MainMenuGlobalShaderEvolver : BaseShaderEvolverComponent
{
    #region Fields

    [SerializeField]
    private bool inScanViewMeans0To1 = true;

    private bool scanViewSwitchedEventRegistered;

    #endregion

    #region Public Methods and Operators

	public override IEnumerator Start()
	{
		IViewService viewService = Services.GetService<IViewService>();
		while (viewService == null)
		{
			yield return null;
			viewService = Services.GetService<IViewService>();
		}

		if (!this.scanViewSwitchedEventRegistered)
		{
			this.scanViewSwitchedEventRegistered = true;
			viewService.ScanViewSwitched += this.ViewService_ScanViewSwitched;
		}

		this.StartOrReverse(viewService.InScanViewMode ? this.inScanViewMeans0To1 : !this.inScanViewMeans0To1);
	}

	public void OnDestroy()
	{
		// The flag stops an unsubscribe for a handler Start never attached, as when destroyed
		// while still waiting.
		if (this.scanViewSwitchedEventRegistered)
		{
			this.scanViewSwitchedEventRegistered = false;
			IViewService viewService = Services.GetService<IViewService>();
			if (viewService != null)
			{
				viewService.ScanViewSwitched -= this.ViewService_ScanViewSwitched;
			}
		}
	}

    #endregion

    #region Methods

    private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
    {
        this.StartOrReverse(e.InScanViewMode ? this.inScanViewMeans0To1 : !this.inScanViewMeans0To1);
    }

    #endregion
}
