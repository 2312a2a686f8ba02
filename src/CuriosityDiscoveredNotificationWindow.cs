/*
 * Shows a curiosity-discovered notification with a table of its effects that appear one after
 * another. Load derives itemDelay from the first modifier of the description, so the items begin
 * only after the description's animation. Refresh binds one item per effect info, hides those
 * beyond MaximumItems and staggers the start delays of the rest. The look-at callback first skips
 * any animation still running, and only on a call with nothing running does it close the
 * notification and open the star system view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class CuriosityDiscoveredNotificationWindow
   : NotificationWindow
{
    // Fields
    public UnityEngine.Transform CuriosityEffectItemPrefab;
    public AgeTransform CuriositiesEffectsTable;
    public AgeTransform DescriptionGroup;
    private float itemDelay;
    public int MaximumItems = 2;


    // Methods
    protected override IEnumerator Load ( ) {
        yield return base.Load();
        AgeModifierSet modifierSet = this.NotificationDescription.AgeTransform.AgeFirstModifierSet;
        // Items start once the description's first modifier ends; for example, a duration of 0.5
        // and a start delay of 0.3 give 0.8.
        this.itemDelay = modifierSet.ModifierItems[ 0].Duration + modifierSet.ModifierItems[ 0].StartDelay;
        this.CuriositiesEffectsTable.StrictVisibility = true;
        yield break;
    }

    protected override  void OnEndShow ( ) {
        base.OnEndShow();
        this.RefreshNow();
    }

    protected override  void Refresh ( ) {
        base.Refresh();
        this.NotificationCuriosityDiscovered = this.GuiNotification as NotificationCuriosityDiscovered;
        Gui.AssertNotNull((object) this.NotificationCuriosityDiscovered);
        this.CuriositiesEffectsTable.ReserveChildren( this.NotificationCuriosityDiscovered.CuriositiesEffectInfos.Count, this.CuriosityEffectItemPrefab, "CuriosityEffectItem");
        this.CuriositiesEffectsTable.RefreshChildrenIList<CuriosityEffectInfo> (  (IList<CuriosityEffectInfo>) this.NotificationCuriosityDiscovered.CuriositiesEffectInfos, new AgeTransform.RefreshTableItem<CuriosityEffectInfo> (this.BindCuriosityEffectItem));
        this.CuriositiesEffectsTable.ArrangeChildren( false);
        // The right margin of the description equals the table's width, so the text does not run
        // under the effects.
        this.DescriptionGroup.PixelMarginRight = this.CuriositiesEffectsTable.Width;
    }

    private void BindCuriosityEffectItem ( AgeTransform tableItem, CuriosityEffectInfo curiosityEffect, int index) {
        CuriosityEffectItem component = tableItem.GetComponent<CuriosityEffectItem> ();
        // Items at or beyond MaximumItems are created but hidden; with the default of 2, only
        // indexes 0 and 1 are shown.
        if (index >= this.MaximumItems)
        {
            component.AgeTransform.Visible = false;
        }
        else
        {
            component.Refresh( curiosityEffect);
            AgeModifierSet modifierSet = tableItem.AgeFirstModifierSet;
            for (int i = 0; i < modifierSet.ModifierItems.Length; i++)
            {
                // Each item is offset by one modifier duration per index; with itemDelay 0.8 and a
                // duration of 0.4, item 1 starts at 1.2.
                modifierSet.ModifierItems[ i].StartDelay = this.itemDelay + modifierSet.ModifierItems[ i].Duration * (float) index;
            }
        }
    }

    private void OnLookAtSystemCb ( ) {
        // The first click finishes every running animation, and the next click performs the
        // navigation.
        bool skippedAnimation = false;
        for (int i = 0; i < this.AnimateOnEndShowTransforms.Length; i++)
        {
            if (this.AnimateOnEndShowTransforms[ i].ModifiersRunning)
            {
                skippedAnimation = true;
                this.AnimateOnEndShowTransforms[ i].Visible = true;
                this.AnimateOnEndShowTransforms[ i].ResetAllModifiers( false, false, true);
                this.Dirty = true;
            }
        }
        foreach (AgeTransform ageTransform in this.CuriositiesEffectsTable.GetChildren<AgeTransform>( true))
        {
            if (ageTransform.ModifiersRunning)
            {
                skippedAnimation = true;
                ageTransform.Visible = true;
                ageTransform.ResetAllModifiers( false, true, true);
                this.Dirty = true;
            }
        }
        if ( !skippedAnimation)
        {
            Gui.GuiNotificationService.ToggleGuiNotification( this.GuiNotification, false);
            Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel( this.NotificationCuriosityDiscovered.CuriosityController.GetNode().GUID);
        }
    }

    // Properties
    private NotificationCuriosityDiscovered NotificationCuriosityDiscovered
    {get;set;}
}
