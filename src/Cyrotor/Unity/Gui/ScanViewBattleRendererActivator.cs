/*
 * Waits, one frame at a time, until the view service is registered, then subscribes once to its
 * scan-view switch event. Each switch then shows or hides the battle renderer to match the new
 * mode. The registration flag is shared by Start and OnDestroy, so OnDestroy detaches only after
 * Start has actually subscribed. It looks the service up again because no reference to it is kept
 * in a field.
 */
namespace Cyrotor.Unity.Gui
{
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Graphics;
    using Cyrotor.Unity.View;
    using System.Collections;
    using UnityEngine;

    public class ScanViewBattleRendererActivator : MonoBehaviour
    {
        private bool scanViewSwitchedEventRegistered;

        public IEnumerator Start()
        {
            global::IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<global::IViewService>();
            // The service may not exist yet when this component starts, so the loop yields a frame
            // and retries until it appears.
            while (viewService == null)
            {
                yield return null;
                viewService = Cyrotor.Unity.Framework.Services.GetService<global::IViewService>();
            }

            if (!this.scanViewSwitchedEventRegistered)
            {
                this.scanViewSwitchedEventRegistered = true;
                viewService.ScanViewSwitched += this.ViewService_ScanViewSwitched;
            }

            yield return null;
        }

        public void OnDestroy()
        {
            if (this.scanViewSwitchedEventRegistered)
            {
                this.scanViewSwitchedEventRegistered = false;
                global::IViewService currentViewService = Cyrotor.Unity.Framework.Services.GetService<global::IViewService>();
                if (currentViewService != null)
                {
                    currentViewService.ScanViewSwitched -= this.ViewService_ScanViewSwitched;
                }
            }
        }

        private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
        {
            ScanViewBattleRenderer battleRenderer = Cyrotor.Unity.Graphics.Services.GetService<ScanViewBattleRenderer>(1);
            if (battleRenderer != null)
            {
                battleRenderer.Show(e.InScanViewMode);
            }
        }
    }
}
