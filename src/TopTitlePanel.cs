/*
 * Lays out a title bar with either a close button or a plain title label, plus an optional
 * scan-view toggle whose label names the current layer's scan view. Setup localizes the title and
 * sizes the bar to the measured text plus the margins of whichever label is shown. On the first
 * call, or once the weakly held layer service has been collected, it fetches the layer service
 * again, subscribes to descriptor changes and sets the scan label from a map of layer names to
 * localization keys. Load fills that map and Unload clears it. Descriptor-change events update the
 * scan label only for layers in the map.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TopTitlePanel : GuiPanel
{
	public TopTitlePanel()
	{
	}

	private Cyrotor.WeakReference<ILayerService> LayerService
	{
		get
		{
			return this.privateLayerService;
		}
		// Unsubscription happens only while the old weak reference's target is alive. A collected
		// service cannot be detached here.
		set
		{
			if (this.privateLayerService != null && this.privateLayerService.Target != null)
			{
				this.privateLayerService.Target.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;
			}

			this.privateLayerService = value;

			if (this.privateLayerService != null && this.privateLayerService.Target != null)
			{
				this.privateLayerService.Target.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
			}
		}
	}

	public void Setup(string title, GameObject closeClient = null, GameObject scanClient = null)
	{
		bool setupScanPanel = false;
		if (this.LayerService == null) // if initial setup
		{
			setupScanPanel = true;
		}
		else if (this.LayerService.Target == null) // garbage collected layer service (when going back to galaxy)
		{
			setupScanPanel = true;
		}

		// The scan label is set here only when the service is fetched again. Otherwise it keeps
		// whatever the last descriptor-change event wrote.
		if (setupScanPanel)
		{
			this.LayerService = Services.GetServiceWeakRef<ILayerService>();
			if (this.LayerService != null && this.LayerService.Target != null)
			{
				StaticString layerNameCurrent = this.LayerService.Target.LayerDescriptorCurrent;
				// A current layer with no entry in the map gets an empty label at setup.
				StaticString scanViewName;
				this.RefreshScanLabel(layerNameCurrent != null && this.scanViewNamesByDescriptorName.TryGetValue(layerNameCurrent, out scanViewName) ? scanViewName.ConvertToString() : string.Empty);

				if (layerNameCurrent == null)
				{
					Gui.LogWarning("LayerService.LayerDescriptorCurrent is null");
				}
			}
		}

		string localizedTitle = Gui.Localize(title);

		this.TitleGroup.Width = this.TitleLabel.Font.ComputeTextWidth(localizedTitle, this.TitleLabel.UsedSize, this.TitleLabel.ForceCaps, false);
		if (closeClient != null)
		{
			this.CloseButton.Visible = true;
			this.CloseButton.OnActivateObject = closeClient;
			this.CloseButtonLabel.Text = localizedTitle;
			this.TitleLabel.Visible = false;
			this.TitleLabel.Text = string.Empty;
			// Only the margins of the label that will be visible are added, so the width matches
			// whichever display mode is chosen.
			this.TitleGroup.Width += this.CloseButtonLabel.AgeTransform.PixelMarginLeft + this.CloseButtonLabel.AgeTransform.PixelMarginRight;
		}
		else
		{
			this.CloseButton.Visible = false;
			this.CloseButton.OnActivateObject = null;
			this.CloseButtonLabel.Text = string.Empty;
			this.TitleLabel.Visible = true;
			this.TitleLabel.Text = localizedTitle;
			this.TitleGroup.Width += this.TitleLabel.AgeTransform.PixelMarginLeft + this.TitleLabel.AgeTransform.PixelMarginRight;
		}
		
		if (scanClient != null)
		{
			this.ScanGroup.Visible = true;

			this.ScanButton.OnActivateObject = scanClient;

			// The notification items panel is shown or hidden together with the scan group.
			this.ScanNotificationItemsPanel.Show(true);
		}
		else
		{
			this.ScanGroup.Visible = false;

			this.ScanButton.OnActivateObject = null;

			this.ScanNotificationItemsPanel.Hide(true);
		}

		IInputOptionsService iInputOptionsService = Services.GetService<IInputOptionsService>();
		// The tooltip is rebuilt on each Setup, so it picks up the current scan-view toggle
		// binding.
		this.ScanGroup.AgeTooltip.Content = Gui.LocalizeWithShortcut("%GameOverlayScanDescription", iInputOptionsService.InputBindingsToggleScanView);

		this.AgeTransform.Width = this.TitleGroup.Width;

		this.AgeTransform.CenterOnParentHorizontally();
	}

	public override void Load()
	{
		base.Load();

		// Several layers share a key. PaintingLayer and GalaxyMapLayer both map to
		// %DiplomacyScanViewTitle. Indexer assignment overwrites an existing entry, so calling
		// Load twice without Unload does not throw.
		this.scanViewNamesByDescriptorName[new StaticString("PaintingLayer")] = new StaticString("%DiplomacyScanViewTitle");
		this.scanViewNamesByDescriptorName[new StaticString("GalaxyMapLayer")] = new StaticString("%DiplomacyScanViewTitle");
		this.scanViewNamesByDescriptorName[new StaticString("InformativeGalaxyLayer")] = new StaticString("%TradeScanViewTitle");
		this.scanViewNamesByDescriptorName[new StaticString("ConstellationLayer")] = new StaticString("%TradeScanViewTitle");
		this.scanViewNamesByDescriptorName[new StaticString("SystemsLayer")] = new StaticString("%EconomyScanViewTitle");
		this.scanViewNamesByDescriptorName[new StaticString("SystemLayer")] = new StaticString("%StarSystemOverviewScanViewTitle");
		this.scanViewNamesByDescriptorName[new StaticString("SystemOverviewLayer")] = new StaticString("%StarSystemOverviewScanViewTitle");
		this.scanViewNamesByDescriptorName[new StaticString("SystemManagementLayer")] = new StaticString("%StarSystemManagementScanViewTitle");
		this.scanViewNamesByDescriptorName[new StaticString("PlanetOverviewLayer")] = new StaticString("%PlanetScanViewTitle");
	}

	public override void Unload()
	{
		base.Unload();

		// After this clear, every descriptor-change event fails the lookup and leaves the scan
		// label as it was.
		this.scanViewNamesByDescriptorName.Clear();
	}

	private void RefreshScanLabel(string text)
	{
		this.ScanLabel.Text = text;
		// The group width is the label width plus its left and right margins, so it fits the new
		// text.
		this.ScanGroup.Width = this.ScanLabel.AgeTransform.PixelMarginLeft + this.ScanLabel.AgeTransform.Width + this.ScanLabel.AgeTransform.PixelMarginRight;
	}

	private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		StaticString layerNameCurrent = e.TargetLayerDescriptor;
		// Unknown layers keep the previous label. In Setup, by contrast, a current layer missing
		// from the map blanks it.
		if (!this.scanViewNamesByDescriptorName.ContainsKey(layerNameCurrent))
		{
			return;
		}

		this.RefreshScanLabel(this.scanViewNamesByDescriptorName[layerNameCurrent]);
	}

	[HeaderAttribute("Title Header")]
	public AgeTransform TitleGroup;
	public AgePrimitiveLabel TitleLabel;
	public AgePrimitiveLabel CloseButtonLabel;
	public AgeControlButton CloseButton;

	[HeaderAttribute("Scan View")]
	public ScanNotificationItemsPanel ScanNotificationItemsPanel;
	public AgeTransform ScanGroup;
	public AgePrimitiveLabel ScanLabel;
	public AgeControlButton ScanButton;

	private Cyrotor.WeakReference<ILayerService> privateLayerService;
	private Dictionary<StaticString, StaticString> scanViewNamesByDescriptorName = new Dictionary<StaticString, StaticString>();
}
