/*
 * Base for scan-view windows that are made of sections. Start creates one section per prefab, Load
 * hands each section the window's ScanViewGuiElement, and show, hide and refresh are forwarded to
 * the sections. Changing the player empire binds or unbinds every section and moves the Refreshed
 * subscription to the new empire. Empire refreshes and end-turn state changes only set Dirty, so
 * the work happens in the next Refresh. Exit or RightClick toggles the scan view through
 * IViewService.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

public abstract class GuiScanViewWindow : GuiWindow, IInputHandler
{
    #region Editor Data

    public AgeTransform SectionContainer;

    public UnityEngine.Transform[] SectionPrefabs;

    #endregion

    #region Fields

    private Empire inspectedEmpire = null;
    /// <summary>
    /// Sections in prefab order, filled in Start and used by every later lifecycle step.
    /// </summary>
    protected List<ScanViewWindowSection> sections = new List<ScanViewWindowSection>();

    private IEndTurnService endTurnService;

    private ScanViewWindowGuiElement scanViewGuiElement;

    #endregion

    #region Constructors and Destructors

    protected GuiScanViewWindow()
    {}

    #endregion

    #region Properties

    public Empire InspectedEmpire
    {
        get
        {
            return this.inspectedEmpire;
        }

        // The Refreshed handler moves from the old empire to the new one, so only the inspected
        // empire marks the window dirty.
        private set
        {
            if (this.inspectedEmpire != null)
            {
                this.inspectedEmpire.Refreshed -= this.Empire_Refreshed;
            }

            this.inspectedEmpire = value;

            if (this.inspectedEmpire != null)
            {
                this.inspectedEmpire.Refreshed += this.Empire_Refreshed;
            }
        }
    }

    public ScanViewWindowGuiElement ScanViewGuiElement
    {
        get
        {
            if (this.scanViewGuiElement == null)
            {
                // Looks up the element by the runtime type name, so each subclass gets its own
                // element, such as "PlanetScanViewWindow"; a failed lookup leaves the field null
                // and is retried on the next access.
                this.scanViewGuiElement = Gui.GetGuiElement(this.GetType().ToString()) as ScanViewWindowGuiElement;
            }

            return this.scanViewGuiElement;
        }
    }

    #endregion

    #region IInputHandler

    public virtual bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.Exit ||
            inputAction == InputAction.RightClick)
        {
            IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();

            // The view service is required here; the assertion flags a missing one before the
            // toggle.
            Gui.AssertNotNull(viewService);

            viewService.OnScanViewToggle();

            return true;
        }

        return false;
    }

    #endregion

    #region GuiWindow

    protected override IEnumerator Start()
    {
        yield return base.Start();

        // instantiate sections
        if (this.SectionContainer != null && this.SectionPrefabs.Length > 0)
        {
            for (int i = 0; i < this.SectionPrefabs.Length; i++)
            {
                // Each child is named after the window and the prefab, so a window "ScanView" with
                // a prefab "Stats" gives "ScanView_Stats".
                ScanViewWindowSection window = this.SectionContainer.InstantiateChild<ScanViewWindowSection>(
                    this.SectionPrefabs[i],
                    string.Format("{0}_{1}", this.gameObject.name, this.SectionPrefabs[i].name));

                this.sections.Add(window);
            }
        }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        for (int i = 0; i < this.sections.Count; i++)
        {
            // The element is handed over before Load, so a section can read it while loading.
            this.sections[i].ScanViewGuiElement = this.ScanViewGuiElement;
            this.sections[i].Load(this);
        }
    }

    protected override void Unload()
    {
        for (int i = 0; i < this.sections.Count; i++)
        {
            this.sections[i].ScanViewGuiElement = null;
            this.sections[i].Unload();
        }

        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        yield return Gui.WaitForServiceThenAssign<IEndTurnService>(
            delegate(IEndTurnService service)
                {
                    this.endTurnService = service;
                });

        // Subscribes only if the wait assigned a service.
        if (this.endTurnService != null)
        {
            this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
        }
    }

    protected override void OnGameReleasing()
    {
        if (this.endTurnService != null)
        {
            this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            this.endTurnService = null;
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        for (int i = 0; i < this.sections.Count; i++)
        {
            this.sections[i].OnShow(instant);
        }

        // Forces a full refresh on every show, covering changes that were skipped while the window
        // was hidden.
        this.Dirty = true;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        for (int i = 0; i < this.sections.Count; i++)
        {
            this.sections[i].OnHide(instant);
        }

        // Clears any pending refresh, because a hidden window has nothing to redraw.
        this.Dirty = false;
    }

    protected override void Refresh()
    {
        base.Refresh();

        if (this.ScanViewGuiElement == null)
        {
            Gui.LogWarning("Cannot find the ScanViewWindowGuiElement '{0}'", this.ScanViewGuiElement);
        }

        if (this.Shown)
        {
            for (int i = 0; i < this.sections.Count; i++)
            {
                // Only sections whose transform is visible are refreshed.
                if (this.sections[i].AgeTransform.Visible)
                {
                    this.sections[i].Refresh();
                }
            }
        }
    }

    protected virtual void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        var currentEmpire = playerEmpire;

        this.InspectedEmpire = currentEmpire;

        for (int i = 0; i < this.sections.Count; i++)
        {
            // A null empire unbinds every section instead of binding it.
            if (this.InspectedEmpire != null)
            {
                this.sections[i].Bind(this.InspectedEmpire);
            }
            else
            {
                this.sections[i].Unbind();
            }
        }
    }

    #endregion

    private void OnCloseViewCb(GameObject obj = null)
    {
        // Performs the same scan-view toggle as Exit in HandleInput; the optional parameter also
        // allows a call without an argument.
        var viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
        Gui.AssertNotNull(viewService);
        viewService.OnScanViewToggle();
    }

    #region Events

    private void Empire_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Hidden windows are not marked, since OnBeginShow sets Dirty when they next open.
        if (this.Shown)
        {
            this.Dirty = true;
        }
    }

    #endregion
}
