/*
 * Adds map-layer awareness to scan-view windows. Once ILayerService is available, every
 * LabelMetaModifier found under the window animates to the current layer and to each new layer the
 * service reports. If the visibility filter modifier gives the new layer a positive alpha, the
 * window passes its ScanViewGuiElement to the overlay captions panel and shows its sections again.
 * HandleInput is overridden to return false, so Exit and RightClick no longer toggle the scan view
 * from these windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Object = UnityEngine.Object;

public abstract class GuiLayeredScanViewWindow : GuiScanViewWindow
{
    #region Editor Data

    /// <summary>
    /// Its TargetAlphas and LayerDescriptorNames are read as parallel lists indexed together.
    /// </summary>
    public LabelMetaModifier VisibilityFilterMetaModifier;

    #endregion

    #region Fields

    /// <summary>
    /// Collected in Awake; GetComponentsInChildren without an argument skips inactive children.
    /// </summary>
    private LabelMetaModifier[] metaModifiers;

    private Cyrotor.WeakReference<ILayerService> privateLayerService;

    #endregion

    #region Properties

    protected Cyrotor.WeakReference<ILayerService> LayerService
    {
        get
        {
            return this.privateLayerService;
        }
        set
        {
            // The handler is moved from the old live target to the new one, so at most one service
            // instance drives layer changes.
            if (this.privateLayerService != null && 
                this.privateLayerService.Target != null)
            {
                this.privateLayerService.Target.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;
            }

            this.privateLayerService = value;

            if (this.privateLayerService != null && 
                this.privateLayerService.Target != null)
            {
                this.privateLayerService.Target.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
            }
        }
    }

    public StaticString CurrentLayerDescriptor { get; protected set; }

    #endregion

    #region IInputHandler

    public override bool HandleInput(StaticString inputAction)
    {
        return false;
    }

    #endregion

    #region GuiLayeredWindow

    protected override void Awake()
    {
        base.Awake();
        this.metaModifiers = this.GetComponentsInChildren<LabelMetaModifier>();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return  base.OnGameCreated();

        yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>(
            delegate(Cyrotor.WeakReference<ILayerService> serviceWeakRef)
                {
                    this.LayerService = serviceWeakRef;
                });

        for (int i = 0; i < this.metaModifiers.Length; i++)
        {
            // Snaps every modifier to the layer that is current once the service arrives; this
            // needs a live service target.
            this.metaModifiers[i].AnimateToLayer(this.LayerService.Target.LayerDescriptorCurrent);
        }
    }

    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();
        // The layer handler is detached after the base release runs.
        this.LayerService = null;
    }

    protected virtual void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        this.CurrentLayerDescriptor = e.TargetLayerDescriptor;

        for (int i = 0; i < this.metaModifiers.Length; i++)
        {
            this.metaModifiers[i].AnimateToLayer(this.CurrentLayerDescriptor);
        }

        for (int i = 0; i < this.VisibilityFilterMetaModifier.TargetAlphas.Count; i++)
        {
            // A layer passes when its name matches the target layer and its alpha is above zero.
            if ((this.VisibilityFilterMetaModifier.TargetAlphas[i] > 0) &&
                 e.TargetLayerDescriptor == this.VisibilityFilterMetaModifier.LayerDescriptorNames[i])
            {
                // The captions panel is pointed at this window's element even when the window has
                // no sections.
                var scanOverlayWindow = Gui.GuiService.GetWindow<ScanOverlayWindow>(true);
                scanOverlayWindow.CaptionsPanel.ScanViewGuiElement = this.ScanViewGuiElement;

                if (this.sections.Count > 0)
                {
                    for (int j = 0; j < this.sections.Count; j++)
                    {
                        this.sections[j].OnShow(true);
                    }

                    // Stops at the first matching layer, but only when sections exist; otherwise
                    // later matches are checked too.
                    break;
                }
            }
        }
    }

    #endregion
}
