/*
 * Draws a senate law card in one of three modes: a bound law, an available slot, or a locked slot.
 * Each Bind variant sets the icon area, title, banner, active symbol, forced-law badge, tooltip,
 * double-click target and highlight registration, so the card can switch modes when rebound. The
 * toggle and double-click callbacks send the card to the client and play a sound, and only when a
 * client is set.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class LawCard : GuiBehaviour {
        public static readonly StaticString SubCategoryForcedLaw = new StaticString("SubCategoryForcedLaw");
        public static readonly StaticString AvailableLawSlot = new StaticString("AvailableLawSlot");
        public static readonly StaticString LockedLawSlot = new StaticString("LockedLawSlot");

        public AgeControlToggle Toggle;
        public AgeControlButton DoubleClickButton;

        public AgeTransform IconGroup;
        public AgePrimitiveImage LawIcon;

        public AgeTransform TitleGroup;
        public AgePrimitiveLabel LawShortTitle;

        public AgeTransform UnsupportedForeground;

        public AgeTransform BannerGroup;
        public AgePrimitiveImage PoliticsIcon;

        public AgeTransform ForcedLawFrame;
        public AgePrimitiveImage ForcedLawIcon;

        public AgeTooltip Tooltip;

        public AgeTransform ActiveSymbol;

        public AgeTransform ContextualAlertIcon;

        public GuiHighlightBaseTarget HighlightTarget;

        /// <summary>
        /// This field is set by the client overload of Bind and by BindAsAvailableSlot. The plain
        /// law Bind leaves it as it was.
        /// </summary>
        private GameObject client;

        public GuiLaw GuiLaw { get; private set; }

        public void Bind(GuiLaw guiLaw, Senate senate, bool disabled, bool faded = false)
        {
                this.GuiLaw = guiLaw;
                // The icon area stops at 60 percent here, while the slot modes, which hide the
                // title and banner, use 100.
                this.IconGroup.PercentBottom = 60;

                this.LawIcon.Image = this.GuiLaw.GetImage(Gui.ImageSize.Medium);

                this.TitleGroup.Visible = true;
                this.LawShortTitle.Text = this.GuiLaw.Title;

                this.BannerGroup.Visible = true;
                this.PoliticsIcon.Image = this.GuiLaw.GuiPolitics.GetImage(Gui.ImageSize.Small);
                this.PoliticsIcon.TintColor = this.GuiLaw.GuiPolitics.Color;

                this.UpdateForcedLawIcon();
                this.ActiveSymbol.Visible = this.GuiLaw.IsActive;
                // Double-clicks are routed back to this card only for an enabled law that is not
                // already active. Otherwise they have no target.
                this.DoubleClickButton.OnDoubleClickObject = !disabled && !this.GuiLaw.IsActive ? this.gameObject : null;

                this.Tooltip.Class = this.GuiLaw.IsActive ? "ActiveLaw" : "Law";
                this.Tooltip.Content = this.GuiLaw.LawDefinition.Name;
                this.Tooltip.Target = this.GuiLaw;
                this.Tooltip.Context = senate;
                this.Tooltip.Anchor = null;
                this.Tooltip.AnchorMode = AgeTooltipAnchorMode.TopLeft;

                this.AgeTransform.Enable = !disabled;
                // Alpha is only touched for enabled cards, and it uses the fade factor when faded
                // is set.
                if (!disabled)
                {
                        this.AgeTransform.Alpha = faded ? this.AgeTransform.FadeOnDisableFactor : 1f;
                }

                this.UnsupportedForeground.Visible = false;

                Gui.ForceRealTextureSize(this.LawIcon);

                // Any earlier highlight registration is dropped here, and the client overload
                // registers again afterwards.
                this.HighlightTarget.Unregister();

                // ContextualAlertIcon and ForcedLawIcon are optional references, hence the null
                // checks.
                if (this.ContextualAlertIcon != null)
                        this.ContextualAlertIcon.Visible = false;
        }

        public void Bind(GuiLaw guiLaw, Senate senate, bool disabled, GameObject client, string containerName, bool faded = false)
        {
                this.client = client;
                // Specify must follow the inner Bind, because that Bind unregisters the highlight
                // target. The reverse order would leave the card unregistered.
                this.Bind(guiLaw, senate, disabled, faded);
                this.HighlightTarget.Specify(containerName, string.Empty, "Card", this.GuiLaw.Name);
        }

        public void Unbind()
        {
                if (this.ContextualAlertIcon != null)
                        this.ContextualAlertIcon.Visible = false;

                this.HighlightTarget.Unregister();
                this.Tooltip.ReleaseData();
                this.GuiLaw = null;
                this.client = null;
        }

        public void BindAsAvailableSlot(GameObject client, int index, bool newlyActive = false)
        {
                // GuiLaw is cleared before UpdateForcedLawIcon so that the forced badge is hidden
                // on slots.
                this.GuiLaw = null;
                this.client = client;

                this.IconGroup.PercentBottom = 100;
                this.LawIcon.Image = Gui.GetTexture(LawCard.AvailableLawSlot, Gui.ImageSize.Medium);

                this.TitleGroup.Visible = false;

                this.UnsupportedForeground.Visible = false;

                this.BannerGroup.Visible = false;

                this.ActiveSymbol.Visible = false;
                // The double-click goes straight to the client object instead of through
                // OnDoubleClickCb on this card.
                this.DoubleClickButton.OnDoubleClickObject = client;

                this.UpdateForcedLawIcon();

                // Tooltip data from a previously bound law is released before the simple slot text
                // is set.
                this.Tooltip.ReleaseData();
                this.Tooltip.Class = "Simple";
                this.Tooltip.Content = "%VoteLawsButtonDescription";
                this.Tooltip.Anchor = this.AgeTransform;
                this.Tooltip.AnchorMode = AgeTooltipAnchorMode.BottomCenter;

                this.AgeTransform.Enable = true;

                Gui.ForceRealTextureSize(this.LawIcon);

                this.HighlightTarget.Unregister();
                // Slots register under SenateScreen with their index, so index 2 registers as slot
                // "2" of the Available group.
                this.HighlightTarget.Specify("SenateScreen", "Available", "Slot", index.ToString());

                if (this.ContextualAlertIcon != null)
                        this.ContextualAlertIcon.Visible = newlyActive;
        }

        public void BindAsLockedSlot(int index)
        {
                this.GuiLaw = null;
                this.client = null;

                this.IconGroup.PercentBottom = 100;
                this.LawIcon.Image = Gui.GetTexture(LawCard.LockedLawSlot, Gui.ImageSize.Medium);

                this.TitleGroup.Visible = false;

                this.UnsupportedForeground.Visible = false;

                this.BannerGroup.Visible = false;

                this.ActiveSymbol.Visible = false;

                // The field was cleared just above, so a locked slot has no double-click target.
                this.DoubleClickButton.OnDoubleClickObject = client;

                this.UpdateForcedLawIcon();

                this.Tooltip.ReleaseData();
                this.Tooltip.Class = "Simple";
                this.Tooltip.Content = "%LockedLawSlotDescription";
                this.Tooltip.Anchor = this.AgeTransform;
                this.Tooltip.AnchorMode = AgeTooltipAnchorMode.BottomCenter;

                // Locked slots are the only mode that always disables the card.
                this.AgeTransform.Enable = false;

                Gui.ForceRealTextureSize(this.LawIcon);

                this.HighlightTarget.Unregister();
                this.HighlightTarget.Specify("SenateScreen", "Locked", "Slot", index.ToString());

                if (this.ContextualAlertIcon != null)
                        this.ContextualAlertIcon.Visible = false;
        }

        private void UpdateForcedLawIcon()
        {
                if (this.ForcedLawIcon != null)
                {
                        // The badge shows only for a bound, forced law, and the frame follows the
                        // badge's visibility.
                        this.ForcedLawIcon.Visible = this.GuiLaw != null && this.GuiLaw.IsForced;
                        this.ForcedLawIcon.Image = Gui.GetTexture(LawCard.SubCategoryForcedLaw, Gui.ImageSize.Small);
                        this.ForcedLawIcon.AgeTransform.AgeTooltip.Content = Gui.GetDescription(LawCard.SubCategoryForcedLaw);
                        this.ForcedLawFrame.Visible = this.ForcedLawIcon.Visible;
                }
        }

        private void OnSwitchCb(GameObject obj = null)
        {
                if (this.client != null)
                {
                        this.client.SendMessage("OnToggleLawCard", this);
                        // Each callback plays its own sound, and only after the message is sent to
                        // a client.
                        Gui.PlaySound(228105725u);
                }
        }

        private void OnDoubleClickCb(GameObject obj = null)
        {
                if (this.client != null)
                {
                        this.client.SendMessage("OnDoubleClickLawCard", this);
                        Gui.PlaySound(3008919637u);
                }
        }
}
