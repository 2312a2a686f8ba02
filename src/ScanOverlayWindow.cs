/*
 * Coordinates the scan-view overlay's child panels (captions, hacking banner, traitors banner,
 * hacking dashboard, notifications and tooltips) through load, game creation, player change, show,
 * hide and refresh. Game services are assigned in OnGameCreated through properties whose setters
 * move event subscriptions, so OnGameReleasing detaches them just by assigning null. Service
 * events mark the window Dirty while it is shown, and Refresh updates the panels. The three
 * hacking panels take part only when the DLC check in OnGameCreated passes. HandleInput turns
 * right click and exit into closing a prompt, leaving the current hacking mode or leaving scan
 * view.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public class ScanOverlayWindow : GuiWindow, IInputHandler
{
    /// <summary>
    /// Returns true when the input is consumed. Right click is handled first: an open
    /// overcapping-allocation prompt is closed and the click consumed. A click whose active control
    /// is a hacking operation line, notification item, processing power cell or the processing
    /// power group returns false, unconsumed. Any other right click falls through to the same
    /// handling as exit.
    /// </summary>
    public bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick)
        {
            var currentPromptWindow = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);

            if (currentPromptWindow != null &&
                currentPromptWindow.Shown &&
                (currentPromptWindow.PromptGuiElement.Name == ScanViewWindowHackingBanner.OvercappingAllocationProvidersPromptName))
            {
                currentPromptWindow.OnCloseCb();

                return true;
            }

            AgeControl activeControl = AgeManager.Instance.ActiveControl;

            if (activeControl != null &&
                (activeControl.GetComponent<HackingOperationLine>() != null ||
                 activeControl.GetComponent<ScanNotificationItem>() != null ||
                 activeControl.GetComponent<AllocatedProcessingPowerCell>() != null ||
                 activeControl.AgeTransform == HackingBanner.ProcessingPowerGroup))
            {
                return false;
            }
        }

        if (inputAction == InputAction.Exit || inputAction == InputAction.RightClick)
        {
            IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
            Gui.AssertNotNull(viewService);
            ICursorService cursorService = Services.GetService<ICursorService>();
            Gui.AssertNotNull(cursorService);

            // The active hacking mode decides what backing out means; in every case the input is
            // reported as consumed, even when nothing changes.
            switch (this.HackingDashboard.ActiveMode)
            {
                case ScanViewWindowHackingDashboard.HackingMode.None:
                default:
                    var currentPromptWindow = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);

                    // Outside any hacking mode, scan view is toggled unless the hacking-operation
                    // toggle prompt is up.
                    if (!currentPromptWindow.Shown ||
                        (currentPromptWindow.PromptGuiElement.Name != ScanGalaxyCursor.ToggleHackingOperationPromptName))
                    {
                        viewService.OnScanViewToggle();
                    }
                    break;

                case ScanViewWindowHackingDashboard.HackingMode.HackingOperation:
                    HackingOperationCursor hackingOperationCursor = Gui.GetCursor() as HackingOperationCursor;

                    // A missing cursor, no starting point yet, or edition mode drops back to no
                    // mode. With a starting point chosen outside edition mode, the input is
                    // consumed and nothing changes.
                    if (hackingOperationCursor == null ||
                        !hackingOperationCursor.StartingPointSelected ||
                        hackingOperationCursor.IsInEditionMode)
                    {
                        this.HackingDashboard.OnToggleMode(ScanViewWindowHackingDashboard.HackingMode.None);
                    }
                    break;

                case ScanViewWindowHackingDashboard.HackingMode.OffensiveProgram:
                case ScanViewWindowHackingDashboard.HackingMode.DefensiveProgram:
                    currentPromptWindow = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);

                    // While the pick-operation prompt is shown, the input is swallowed and the
                    // program mode is kept.
                    if (currentPromptWindow.Shown && (currentPromptWindow.PromptGuiElement.Name == HackingProgramCursor.PickHackingOperationPromptName))
                    {
                        return true;
                    }

                    this.HackingDashboard.OnToggleMode(ScanViewWindowHackingDashboard.HackingMode.None);
                    break;
            }

            return true;
        }

        return false;
    }

    public void RequestHackingOperationHighlight()
    {
        this.HackingDashboard.RequestHackingOperationHighlight();
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        // The DLC service is awaited before the child panels load; OnGameCreated reads it to
        // decide whether hacking is enabled.
        yield return Gui.WaitForServiceThenAssign<IDownloadableContentService>(service => this.dlcService = service);

        this.GameOverlayTooltipPanel.Load();
        this.CaptionsPanel.Load(this);
        this.HackingBanner.Load(this);
        this.TraitorsBanner.Load(this);
        this.HackingDashboard.Load(this);
        this.ScanNotificationPanel.Load();
    }

    protected override void Unload()
    {
        this.dlcService = null;
        this.CaptionsPanel.Unload();
        this.HackingBanner.Unload();
        this.TraitorsBanner.Unload();
        this.HackingDashboard.Unload();
        this.ScanNotificationPanel.Unload();
        this.GameOverlayTooltipPanel.Unload();

        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        // Each service is awaited in turn; assigning through the properties also subscribes this
        // window to the service's events.
        yield return Gui.WaitForServiceThenAssign<ILayerService>(service => this.LayerService = service);
        yield return Gui.WaitForServiceThenAssign<IHackingService>(service => this.HackingService = service);
        yield return Gui.WaitForServiceThenAssign<IEndTurnService>(service => this.EndTurnService = service);
        // The hacking operation renderer service is only awaited, not kept, so game creation
        // continues only once it exists.
        yield return Gui.WaitForService<IHackingOperationRendererService>();
        yield return Gui.WaitForServiceThenAssign<IGuiNotificationService>(service => this.GuiNotificationService = service);
		yield return this.ScanNotificationPanel.OnGameCreated();
		this.HackingBanner.OnGameCreated();

		// The list is rebuilt from scratch. VisibilityFilter and the notification panel's label
		// are always included; the hacking panels' labels only when hacking is enabled.
		this.metaModifiers.Clear();
		this.metaModifiers.Add(this.VisibilityFilter);
		this.metaModifiers.Add(this.ScanNotificationPanel.GetComponent<LabelMetaModifier>());
		// A missing DLC service counts as hacking disabled.
		this.hackingEnabled = dlcService != null && this.dlcService.IsShared(DownloadableContent18.ReadOnlyName);
		if (hackingEnabled)
		{
			this.metaModifiers.Add(this.HackingBanner.GetComponent<LabelMetaModifier>());
			this.metaModifiers.Add(this.TraitorsBanner.GetComponent<LabelMetaModifier>());
			this.metaModifiers.Add(this.HackingDashboard.GetComponent<LabelMetaModifier>());
		}
		else
		{
			this.HackingDashboard.AgeTransform.Visible = false;
			this.HackingBanner.AgeTransform.Visible = false;
			this.TraitorsBanner.AgeTransform.Visible = false;
		}
        // Every collected label is animated to the current layer so the overlay starts in step
        // with it.
        for (int i = 0; i < this.metaModifiers.Count; i++)
        {
            this.metaModifiers[i].AnimateToLayer(this.LayerService.LayerDescriptorCurrent);
        }

        this.CurrentLayerDescriptor = this.LayerService.LayerDescriptorCurrent;
    }

    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();

        this.metaModifiers.Clear();

        // Assigning null through the properties detaches every service event subscribed in
        // OnGameCreated.
        this.GuiNotificationService = null;
        this.LayerService = null;
        this.HackingService = null;
        this.EndTurnService = null;
        this.ScanNotificationPanel.OnGameReleasing();
		this.HackingBanner.OnGameReleasing();
     }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.GameOverlayTooltipPanel.OnParentShow();
        this.CaptionsPanel.OnShow(instant);
		if (hackingEnabled)
		{
			this.HackingBanner.OnShow(instant);
			this.TraitorsBanner.OnShow(instant);
			this.HackingDashboard.OnShow(instant);
		}
        // Re-read on each show, after which the window is marked dirty so its panels are updated.
        this.CurrentLayerDescriptor = this.LayerService.LayerDescriptorCurrent;
        this.Dirty = true;
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        this.GameOverlayTooltipPanel.OnParentHide();
        this.CaptionsPanel.OnHide(true);
        this.ScanNotificationPanel.Hide(true);
		if (hackingEnabled)
		{
			this.HackingBanner.OnHide(true);
			this.TraitorsBanner.OnHide(true);
			this.HackingDashboard.OnHide(true);
		}
        // Clearing Dirty drops any refresh requested while the window was closing.
        this.Dirty = false;
    }

    protected override void Refresh()
    {
        base.Refresh();

		// Hacking panels refresh before the layout pass, which reads the traitors banner's
		// position and heights. The captions panel, which checks whether the traitors banner can
		// be displayed, comes last.
		if (hackingEnabled)
		{
			this.HackingBanner.Refresh();
			this.TraitorsBanner.Refresh();
			this.HackingDashboard.Refresh();
		}
		this.RefreshPositionAndSize();
        this.CaptionsPanel.Refresh();

        // The notification panel is shown only while the player's empire has at least one scan
        // notification.
        if (GuiNotificationService.GetPlayerEmpireScanGuiNotificationsCount() > 0)
        {
            this.ScanNotificationPanel.Show(true);
        }
        else
        {
            this.ScanNotificationPanel.Hide(true);
        }
    }

    protected virtual void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        // A null empire unbinds the same four panels; the notification panel is neither bound nor
        // unbound here.
        if (playerEmpire != null)
        {
            this.CaptionsPanel.Bind(playerEmpire as Empire);
            this.HackingBanner.Bind(playerEmpire as Empire);
            this.TraitorsBanner.Bind(playerEmpire as Empire);
            this.HackingDashboard.Bind(playerEmpire as Empire);
        }
        else
        {
            this.CaptionsPanel.Unbind();
            this.HackingBanner.Unbind();
            this.TraitorsBanner.Unbind();
            this.HackingDashboard.Unbind();
        }
    }

    private void RefreshPositionAndSize()
    {
        // Rank 0 and rank 1 of the hacking group's height reach the traitors banner's minimum and
        // maximum extent. Example: the banner at Y 30 with MinHeight 60 and MaxHeight 240, at
        // upscale 1.5, gives 60 and 180.
        AgeModifierItem item = this.HackingGroup.AgeFirstModifierSet.GetModifierItem("AgeTransform", "Height");
        Gui.AssertNotNull(item);

		bool showTraitorInfos = false;
		if (hackingEnabled)
		{
			item.SetValue(0, (this.TraitorsBanner.AgeTransform.Y + this.TraitorsBanner.MinHeight) / AgeUtils.CurrentUpscaleFactor());
			item.SetValue(1, (this.TraitorsBanner.AgeTransform.Y + this.TraitorsBanner.MaxHeight) / AgeUtils.CurrentUpscaleFactor());

			// The stored traitor-info flag defaults to true when the key is absent.
			showTraitorInfos = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GameApplication.Registers.ShowScanViewTraitorInfos, true);
		}
		else
		{
			// Without hacking, only rank 0 is set, to zero, and showTraitorInfos stays false, so
			// the reset below receives the same value as hidden traitor infos.
			item.SetValue(0, 0f);
		}

		this.HackingGroup.ResetAllModifiers(!showTraitorInfos, false, true);
        // Extents are recomputed after the reset so the group's layout reflects the new height.
        this.HackingGroup.ComputeExtents(0f, 0f);
    }


    private void OnValidateHackingOperationTarget()
    {
        // Acts only when the current cursor is a hacking operation cursor: the operation is
        // started and a sound is played; otherwise nothing happens.
        HackingOperationCursor hackingOperationCursor = Gui.GetCursor() as HackingOperationCursor;

        if (hackingOperationCursor != null)
        {
            hackingOperationCursor.StartHackingOperation();
            Gui.PlaySound(3092949507u);
        }
    }

    private void OnClosePromptWindow()
    {
        // Forwards the prompt closing to the hacking operation cursor if that is the current
        // cursor.
        HackingOperationCursor hackingOperationCursor = Gui.GetCursor() as HackingOperationCursor;

        if (hackingOperationCursor != null)
        {
            hackingOperationCursor.OnPromptClosed();
        }
    }

    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        // The descriptor and the label animations follow layer changes even while hidden; only the
        // redraw waits until the window is shown.
        this.CurrentLayerDescriptor = e.TargetLayerDescriptor;

        for (int i = 0; i < this.metaModifiers.Count; i++)
        {
            this.metaModifiers[i].AnimateToLayer(this.CurrentLayerDescriptor);
        }

        if (this.Shown)
        {
            this.Dirty = true;
        }
    }

    private void HackingService_HackingOperationsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        // The banner hears about operation changes whether or not the window is shown; only the
        // redraw is gated.
        this.HackingBanner.OnHackingOperationsCollectionChanged(e);

        if (this.Shown)
        {
            this.Dirty = true;
        }
    }

    private void HackingService_HackingProgramsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        if (this.Shown)
        {
            this.Dirty = true;
        }
    }

    private void HackingService_HackingBeaconsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        HackingBeacon hackingBeacon = e.Element as HackingBeacon;

        // Only beacons of the player's empire mark the window dirty; any other element is ignored.
        if (this.Shown && hackingBeacon != null && hackingBeacon.Empire == Gui.PlayerEmpire)
        {
            this.Dirty = true;
        }
    }

    private void HackingService_HackingBackdoorsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        HackingOperationBackdoor hackingOperationBackdoor = e.Element as HackingOperationBackdoor;

        // Backdoors are filtered the same way, by the player's empire.
        if (this.Shown && hackingOperationBackdoor != null && hackingOperationBackdoor.Empire == Gui.PlayerEmpire)
        {
            this.Dirty = true;
        }
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (this.Shown)
        {
            this.Dirty = true;
        }
    }

    private void GuiNotificationService_PlayerEmpireNotificationsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        if (this.Shown)
        {
            this.Dirty = true;
        }
    }
    /// <summary>
    /// Always the first entry of metaModifiers after game creation.
    /// </summary>
    public LabelMetaModifier VisibilityFilter;
    
    public ScanViewWindowCaptionsPanel CaptionsPanel;

    /// <summary>
    /// Its height modifier is driven from the traitors banner in RefreshPositionAndSize.
    /// </summary>
    public AgeTransform HackingGroup;

    public ScanViewWindowHackingBanner HackingBanner;

    public ScanViewWindowTraitorsBanner TraitorsBanner;

    public ScanViewWindowHackingDashboard HackingDashboard;

    public GameOverlayTooltipPanel GameOverlayTooltipPanel;

    public ScanNotificationItemsPanel ScanNotificationPanel;

    /// <summary>
    /// Updated at game creation, on each show and on every layer change event.
    /// </summary>
    public StaticString CurrentLayerDescriptor
    {
        get;
        protected set;
    }

    /// <summary>
    /// Assigning moves the layer-change subscription from the old service to the new one; assigning
    /// null only detaches.
    /// </summary>
    private ILayerService LayerService
    {
        get
        {
            return this.privateLayerService;
        }

        set
        {
            if (this.privateLayerService != null)
            {
                this.privateLayerService.LayerDescriptorChanged -= new EventHandler<LayerDescriptorChangedEventArgs>(this.LayerService_LayerDescriptorChanged);
            }

            this.privateLayerService = value;
            if (this.privateLayerService != null)
            {
                this.privateLayerService.LayerDescriptorChanged += new EventHandler<LayerDescriptorChangedEventArgs>(this.LayerService_LayerDescriptorChanged);
            }
        }
    }

    /// <summary>
    /// Same pattern for four collection events; assigning the same instance again unsubscribes,
    /// then resubscribes once.
    /// </summary>
    private IHackingService HackingService
    {
        get
        {
            return this.privateHackingService;
        }

        set
        {
            if (this.privateHackingService != null)
            {
                this.privateHackingService.HackingOperationsCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.HackingService_HackingOperationsCollectionChanged);
                this.privateHackingService.HackingProgramsCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.HackingService_HackingProgramsCollectionChanged);
                this.privateHackingService.HackingBeaconsCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.HackingService_HackingBeaconsCollectionChanged);
                this.privateHackingService.HackingBackdoorsCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.HackingService_HackingBackdoorsCollectionChanged);
            }
            this.privateHackingService = value;
            if (this.privateHackingService != null)
            {
                this.privateHackingService.HackingOperationsCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.HackingService_HackingOperationsCollectionChanged);
                this.privateHackingService.HackingProgramsCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.HackingService_HackingProgramsCollectionChanged);
                this.privateHackingService.HackingBeaconsCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.HackingService_HackingBeaconsCollectionChanged);
                this.privateHackingService.HackingBackdoorsCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.HackingService_HackingBackdoorsCollectionChanged);
            }
        }
    }

    /// <summary>
    /// Same detach-then-attach pattern for the client state event.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }

        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    private IGuiNotificationService GuiNotificationService
    {
        get
        {
            return this.privateGuiNotificationService;
        }

        set
        {
            if (this.privateGuiNotificationService != null)
            {
                this.privateGuiNotificationService.PlayerEmpireNotificationsCollectionChanged -= this.GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
            }

            this.privateGuiNotificationService = value;
            if (this.privateGuiNotificationService != null)
            {
                this.privateGuiNotificationService.PlayerEmpireNotificationsCollectionChanged += this.GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
            }
        }
    }

    private ILayerService privateLayerService;

    private IHackingService privateHackingService;

    private IEndTurnService privateEndTurnService;

    private IDownloadableContentService dlcService;

    private IGuiNotificationService privateGuiNotificationService;

    /// <summary>
    /// Stays false until OnGameCreated runs the DLC check, so earlier shows, hides and refreshes
    /// skip the hacking panels.
    /// </summary>
    private bool hackingEnabled = false;

    /// <summary>
    /// Labels animated on every layer change; rebuilt in OnGameCreated and emptied in
    /// OnGameReleasing.
    /// </summary>
    private List<LabelMetaModifier> metaModifiers = new List<LabelMetaModifier>();
}
