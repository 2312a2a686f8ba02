/*
 * Drives this shader evolution from the scan-view state. Start waits frame by frame for the view
 * service and subscribes once to its switch event. When AutoStart is set and the evolution has not
 * started, it starts it toward the current mode after AutoStartEvolveDelay, then runs the base
 * Start. Each later switch calls StartOrReverse with the new mode. OnDestroy detaches only if the
 * flag shows a subscription, looking the service up again.
 */
namespace Cyrotor.Unity.Gui
{
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.View;
    using System.Collections;

    public class ScanViewGlobalShaderEvolver : BaseShaderEvolverComponent
    {
        private bool scanViewSwitchedEventRegistered;

        public override IEnumerator Start()
        {
            global::IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<global::IViewService>();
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

            if (this.AutoStart && !this.Started)
            {
                // Reading the current mode covers objects created while scan view is already on.
                this.StartOrReverse(viewService.InScanViewMode, this.AutoStartEvolveDelay);
            }

            yield return base.Start();
        }

        public void OnDestroy()
        {
            if (this.scanViewSwitchedEventRegistered)
            {
                this.scanViewSwitchedEventRegistered = false;
                global::IViewService service2 = Cyrotor.Unity.Framework.Services.GetService<global::IViewService>();
                if (service2 != null)
                {
                    service2.ScanViewSwitched -= this.ViewService_ScanViewSwitched;
                }
            }
        }

        private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
        {
            this.StartOrReverse(e.InScanViewMode);
        }
    }
}
