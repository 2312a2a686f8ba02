/*
 * Shows the scan view's caption groups in a collapsible, scrollable panel whose open state is kept
 * in the application registry under ShowScanViewCaptions. Refresh, also run on every show, hides
 * the panel when there are no groups. Otherwise it reloads the stored state, rebuilds one group
 * per element, caps the height to the screen space left and sets the modifiers straight to the
 * matching state. The toggle callback animates the same modifiers and stores the new state.
 * scrollViewNeeded, set during layout, tells that callback whether the scroll thumb animates too.
 */
namespace Cyrotor.Unity.Gui
{
    using Cyrotor;
    using Cyrotor.Unity.Framework;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class ScanViewWindowCaptionsPanel : ScanViewWindowSection
    {
        public Transform CaptionGroupPrefab;
        public AgeControlScrollView CaptionsScrollView;
        public AgeTransform CaptionsTable;
        public AgeControlToggle CaptionsToggle;
        public AgeTransform ToggleBodyAgeTransform;
        public AgeTransform HorizontalLineTop;
        public AgeTransform PixelCornerTop;

        public ScanViewWindowTraitorsBanner TraitorsBanner;

        /// <summary>
        /// True when the captions are taller than the space left on screen; written only by
        /// RefreshPositionAndSize.
        /// </summary>
        private bool scrollViewNeeded;
        private bool showCaptions = true;

        public override void OnShow(bool instant)
        {
            base.OnShow(instant);

            this.Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            if (this.ScanViewGuiElement != null && this.ScanViewGuiElement.ScanViewCaptionGroupGuiElements != null && this.ScanViewGuiElement.ScanViewCaptionGroupGuiElements.Length > 0)
            {
                base.AgeTransform.Visible = true;
                // The registry, not the field, decides the state on each refresh, so the toggle
                // shows what was last stored.
                this.showCaptions = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GameApplication.Registers.ShowScanViewCaptions);
                this.CaptionsToggle.State = this.showCaptions;

                bool traitorsBannerVisible = this.TraitorsBanner != null && this.TraitorsBanner.CanBeDisplayed;
                this.HorizontalLineTop.Visible = !traitorsBannerVisible;
                this.PixelCornerTop.Visible = !traitorsBannerVisible;

                this.CaptionsToggle.OnResetInteraction();
                this.CaptionsTable.ReserveChildren(this.ScanViewGuiElement.ScanViewCaptionGroupGuiElements.Length, this.CaptionGroupPrefab, "ScanViewCaptionGroup");
                this.CaptionsTable.RefreshChildrenIList<ScanViewCaptionGroupGuiElement>(this.ScanViewGuiElement.ScanViewCaptionGroupGuiElements, new AgeTransform.RefreshTableItem<ScanViewCaptionGroupGuiElement>(this.BindCaptionGroup));
                this.CaptionsTable.ArrangeChildren(false);
                // Must follow ArrangeChildren, since the height cap reads the table's arranged
                // height.
                this.RefreshPositionAndSize();
                base.AgeTransform.ResetAllModifiers(!this.showCaptions, false, true);
                this.ToggleBodyAgeTransform.ResetAllModifiers(!this.showCaptions, true, true);
                // When nothing needs scrolling, the thumb is reset with the same value used for
                // hidden captions.
                this.CaptionsScrollView.VerticalScrollBar.Thumb.ResetAllModifiers(!this.showCaptions || !this.scrollViewNeeded, false, true);
            }
            else
            {
                base.AgeTransform.Visible = false;
            }
        }

        protected override IEnumerator Start()
        {
            yield return base.Start();

            // A missing key is written as false, so the captions start closed and later GetValue
            // calls find a value.
            if (!Cyrotor.Unity.Framework.Application.Registry.TryGetValue<bool>(GameApplication.Registers.ShowScanViewCaptions, out this.showCaptions))
            {
                this.showCaptions = false;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GameApplication.Registers.ShowScanViewCaptions, this.showCaptions);
            }
        }

        private void RefreshPositionAndSize()
        {
            // Extents are computed first so Y reflects the current layout. Example: a table of 400
            // plus a scroll margin of 10 gives 410. With a root height of 1080, a bottom margin of
            // 20 and Y 700, only 360 is available, so the height is capped at 360 and scrolling is
            // needed.
            base.AgeTransform.ComputeExtents(0f, 0f);
            float val = this.CaptionsTable.Height + this.CaptionsScrollView.AgeTransform.PixelMarginBottom;
            float availableHeight = (base.AgeTransform.Screen.Root.Height - base.AgeTransform.PixelMarginBottom) - base.AgeTransform.Y;
            float cappedHeight = Mathf.Min(val, availableHeight);
            this.scrollViewNeeded = val > availableHeight;
            AgeModifierItem heightModifierItem = null;
            if (base.AgeTransform.AgeFirstModifierSet.TryGetModifierItem("AgeTransform", "Height", out heightModifierItem))
            {
                // Rank 1 of the height modifier receives the capped height divided by the upscale
                // factor, 240 for 360 at factor 1.5.
                heightModifierItem.SetValue(1, cappedHeight / AgeUtils.CurrentUpscaleFactor());
            }

            this.CaptionsScrollView.OnPositionRecomputed();
        }

        private void BindCaptionGroup(AgeTransform tableItem, ScanViewCaptionGroupGuiElement captionGroupGuiElement, int index)
        {
            ScanViewCaptionGroup component = tableItem.GetComponent<ScanViewCaptionGroup>();
            if (component != null)
            {
                component.Bind(captionGroupGuiElement);
            }
        }

        private void OnToggleCb(GameObject obj)
        {
            // Unlike Refresh, the toggle animates the panel and its body toward the new state and
            // persists it. The thumb only animates when scrolling is needed; otherwise it keeps
            // the state Refresh gave it.
            this.showCaptions = this.CaptionsToggle.State;

            base.AgeTransform.StartAllModifiers(this.CaptionsToggle.State, false);
            this.ToggleBodyAgeTransform.StartAllModifiers(this.CaptionsToggle.State, true);
            Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GameApplication.Registers.ShowScanViewCaptions, this.showCaptions);

            if (this.scrollViewNeeded)
            {
                this.CaptionsScrollView.VerticalScrollBar.Thumb.StartAllModifiers(this.showCaptions, false);
            }
        }
    }
}
