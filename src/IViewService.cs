/*
 * Extends the framework view service with a scan view mode: a query, a toggle, a forced status and
 * a switch event.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IViewService : Cyrotor.Unity.View.IViewService, IService
{
	event EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

	bool CanToggleScanView { get; }

	bool InScanViewMode { get; }

	bool OnScanViewToggle();

	void ForceScanViewStatus(bool scanViewStatus);
}
