/*
 * Shows a notification that the diplomatic relation with another empire changed, using one of two
 * layouts. The major-empire layout has the previous and new relation plus tables of members of the
 * player's alliance and of the other side's alliance. The minor-empire layout has only the
 * previous and new relation. Refresh fills the layout that matches the other empire and sizes the
 * alliance groups, while OnBeginShow and OnEndShow choose which groups are visible and animate
 * them only on the first show. RefreshPortrait picks either an animated faction portrait or a
 * static image, and OnEndHide unbinds that portrait. A button appears when a member of the
 * player's alliance started a war, and OnNegotiationScreenCb opens negotiation with the initiator
 * to renounce the alliance.
 */
#region

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Cyrotor.Gui;

#endregion

/// <summary>
///   Represents a <see cref="NotificationWindow" /> that handles a <see cref="NotificationDiplomaticRelationChange" />.
/// </summary>
[OptionalRegisteredGuiElement]
public class DiplomaticRelationChangeNotificationWindow : SimpleDescriptionNotificationWindow
{
    #region Fields

    /// <summary>
    /// Prefab that ReserveChildren instances for the rows of both alliance tables; BindMemberLine
    /// leaves a row unfilled if it has no AllianceMemberLine component.
    /// </summary>
    public Transform MemberLinePrefab;

    public AnimatedPortraitDisplay PortraitDisplay;
    /// <summary>
    /// The plain fields feed the major-empire layout and the Minor ones feed the minor-empire
    /// layout; Refresh writes only one set, chosen by whether OtherEmpire is a MajorEmpire.
    /// </summary>
    public AgePrimitiveImage PreviousRelationIcon;
    public AgePrimitiveImage PreviousRelationIconMinor;
    public AgePrimitiveLabel PreviousRelationLabel;
    public AgePrimitiveLabel PreviousRelationLabelMinor;
    public AgePrimitiveImage NewRelationIcon;
    public AgePrimitiveImage NewRelationIconMinor;
    public AgePrimitiveLabel NewRelationLabel;
    public AgePrimitiveLabel NewRelationLabelMinor;

    /// <summary>
    /// Each group wraps its table: Refresh sets the group's Height from the table's extent, or sets
    /// it to 0 when that alliance has no members.
    /// </summary>
    public AgeTransform MyAllianceGroup;
    public AgeTransform MyAllianceTable;
    public AgeTransform TheirAllianceGroup;
    public AgeTransform TheirAllianceTable;
    public AgeTransform DetailsGroup;
    public AgeTransform DetailsGroupMinor;

    /// <summary>
    /// Visible only when the condition checked at the end of Refresh holds.
    /// </summary>
    public AgeTransform DidNotAgreeWarButton;

    /// <summary>
    /// Term that OnNegotiationScreenCb selects automatically in the negotiation window it opens.
    /// </summary>
    public static readonly StaticString RenounceAllianceTermName = "RenounceAlliance";

    #endregion

    #region Properties

    public AnimatedPortrait AnimatedPortrait { get; set; }

    /// <summary>
    /// Cached cast of GuiNotification, set again at the start of OnBeginShow and of Refresh so that
    /// it follows the notification currently bound.
    /// </summary>
    private NotificationDiplomaticRelationChange NotificationDiplomaticRelationChange { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// On the first show every details and alliance group starts hidden, so OnEndShow can reveal
    /// and animate them. On later shows the matching groups are made visible at once and their
    /// modifiers are reset instead of played.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        this.NotificationDiplomaticRelationChange = GuiNotification as NotificationDiplomaticRelationChange;

        Gui.Assert(this.NotificationDiplomaticRelationChange != null);

        base.OnBeginShow(instant);

        if (FirstShow)
        {
            MyAllianceGroup.Visible = false;
            TheirAllianceGroup.Visible = false;
            DetailsGroup.Visible = false;
            DetailsGroupMinor.Visible = false;
        }
        else
        {
            // A major empire uses DetailsGroup plus the alliance groups, each shown only if its
            // list has members; a minor empire uses DetailsGroupMinor alone.
            if (this.NotificationDiplomaticRelationChange.OtherEmpire is MajorEmpire)
            {
                DetailsGroup.Visible = true;
                DetailsGroup.ResetAllModifiers(false, true, true);

                DetailsGroupMinor.Visible = false;

                if (this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count > 0)
                {
                    MyAllianceGroup.Visible = true;
                    MyAllianceGroup.ResetAllModifiers(false, true, true);
                }
                else
                {
                    MyAllianceGroup.Visible = false;
                }

                if (this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count > 0)
                {
                    TheirAllianceGroup.Visible = true;
                    TheirAllianceGroup.ResetAllModifiers(false, true, true);
                }
                else
                {
                    TheirAllianceGroup.Visible = false;
                }
            }
            else
            {
                DetailsGroup.Visible = false;

                DetailsGroupMinor.Visible = true;
                DetailsGroupMinor.ResetAllModifiers(false, true, true);
            }
        }
    }

    /// <summary>
    /// Completes the first-show reveal begun in OnBeginShow: after the base show ends, it makes
    /// visible the groups chosen by empire kind and alliance counts and starts their modifiers.
    /// Later shows need nothing here, because OnBeginShow has already displayed the groups.
    /// </summary>
    protected override void OnEndShow()
    {
        base.OnEndShow();

        if (FirstShow)
        {
            if (this.NotificationDiplomaticRelationChange.OtherEmpire is MajorEmpire)
            {
                DetailsGroup.Visible = true;
                DetailsGroup.StartAllModifiers(true, true);

                if (this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count > 0)
                {
                    MyAllianceGroup.Visible = true;
                    MyAllianceGroup.StartAllModifiers(true, true);
                }
                if (this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count > 0)
                {
                    TheirAllianceGroup.Visible = true;
                    TheirAllianceGroup.StartAllModifiers(true, true);
                }
            }
            else
            {
                DetailsGroupMinor.Visible = true;
                DetailsGroupMinor.StartAllModifiers(true, true);
            }
        }
    }

    protected override void OnEndHide()
    {
        // Releases the portrait bound in RefreshPortrait before the base hide completes.
        this.PortraitDisplay.Unbind();

        base.OnEndHide();
    }

    /// <summary>
    /// Fills the relation icons and labels from PreviousStateName and NewStateName, builds the
    /// alliance tables for a major empire, and decides whether DidNotAgreeWarButton is shown.
    /// </summary>
    protected override void Refresh()
    {
        this.NotificationDiplomaticRelationChange = GuiNotification as NotificationDiplomaticRelationChange;

        Gui.Assert(this.NotificationDiplomaticRelationChange != null);

        base.Refresh();

        // Runs before the layouts are filled; it reads only TheirAllianceGuiEmpires and GuiFaction
        // from the notification.
        RefreshPortrait();

        if (this.NotificationDiplomaticRelationChange.OtherEmpire is MajorEmpire)
        {
            this.PreviousRelationIcon.Image = Gui.GetTexture(this.NotificationDiplomaticRelationChange.PreviousStateName, Gui.ImageSize.Medium, null);
            this.PreviousRelationLabel.Text = Gui.GetLocalizedTitle(this.NotificationDiplomaticRelationChange.PreviousStateName, false);

            this.NewRelationIcon.Image = Gui.GetTexture(this.NotificationDiplomaticRelationChange.NewStateName, Gui.ImageSize.Medium, null);
            this.NewRelationLabel.Text = Gui.GetLocalizedTitle(this.NotificationDiplomaticRelationChange.NewStateName, false);

            if (this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count > 0)
            {
                // ReserveChildren gives the table one row per member, instancing MemberLinePrefab
                // as needed. RefreshChildrenIList then calls BindMemberLine for each member, and
                // ArrangeChildren lays the rows out before the table's size is read below.
                this.MyAllianceTable.ReserveChildren(this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count, this.MemberLinePrefab, "MyAllianceMemberLine");

                this.MyAllianceTable.RefreshChildrenIList(this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires, this.BindMemberLine);
                this.MyAllianceTable.ArrangeChildren(false);

                // The group's height reaches the bottom of the table plus its bottom margin and
                // offset; with Y 20, Height 100, margin 5 and offset 3, the group is 128 pixels
                // tall.
                this.MyAllianceGroup.Height = this.MyAllianceTable.Y + this.MyAllianceTable.Height + this.MyAllianceTable.PixelMarginBottom + this.MyAllianceTable.PixelOffsetBottom;
            }
            else
            {
                // A zero height collapses the group when that alliance is empty.
                this.MyAllianceGroup.Height = 0;
            }

            if (this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count > 0)
            {
                this.TheirAllianceTable.ReserveChildren(this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count, this.MemberLinePrefab, "TheirAllianceMemberLine");

                this.TheirAllianceTable.RefreshChildrenIList(this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires, this.BindMemberLine);
                this.TheirAllianceTable.ArrangeChildren(false);

                this.TheirAllianceGroup.Height = this.TheirAllianceTable.Y + this.TheirAllianceTable.Height + this.TheirAllianceTable.PixelMarginBottom + this.TheirAllianceTable.PixelOffsetBottom;
            }
            else
            {
                this.TheirAllianceGroup.Height = 0;
            }
        }
        else
        {
            this.PreviousRelationIconMinor.Image = Gui.GetTexture(this.NotificationDiplomaticRelationChange.PreviousStateName, Gui.ImageSize.Medium, null);
            this.PreviousRelationLabelMinor.Text = Gui.GetLocalizedTitle(this.NotificationDiplomaticRelationChange.PreviousStateName, false);

            this.NewRelationIconMinor.Image = Gui.GetTexture(this.NotificationDiplomaticRelationChange.NewStateName, Gui.ImageSize.Medium, null);
            this.NewRelationLabelMinor.Text = Gui.GetLocalizedTitle(this.NotificationDiplomaticRelationChange.NewStateName, false);
        }

        // Shown only when all of these hold: the player's alliance has at least two members, the
        // new state is War, the initiator is known and is not the player, and the initiator is in
        // the player's alliance. For example, if the player is allied with one other empire and
        // that empire declares war, every condition is met.
        if (this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Count >= 2 &&
            this.NotificationDiplomaticRelationChange.NewStateName == DiplomaticRelationState.Names.Major.War &&
            this.NotificationDiplomaticRelationChange.InitiatorEmpire != null && 
            this.NotificationDiplomaticRelationChange.InitiatorEmpire.Index != Gui.PlayerEmpire.Index &&
            this.NotificationDiplomaticRelationChange.MyAllianceGuiEmpires.Contains(Gui.GuiWrapperProviderService.GetGuiEmpire(this.NotificationDiplomaticRelationChange.InitiatorEmpire)))
        {
            this.DidNotAgreeWarButton.Visible = true;
        }
        else
        {
            this.DidNotAgreeWarButton.Visible = false;
        }
    }

    /// <summary>
    /// Callback that RefreshChildrenIList calls for each row of both alliance tables; a row without
    /// an AllianceMemberLine is skipped.
    /// </summary>
    private void BindMemberLine(AgeTransform tableItem, GuiEmpire guiEmpire, int index)
    {
        AllianceMemberLine allianceLine = tableItem.gameObject.GetComponent<AllianceMemberLine>();

        if (allianceLine != null)
        {
          allianceLine.Bind(guiEmpire, AgeTextAnchor.MiddleCenter);
        }
    }

    /// <summary>
    /// Chooses the picture in three steps. If the other side's alliance has members, the
    /// notification's own image is shown. Otherwise, if the faction model loads, it is bound to the
    /// animated portrait with the player and the other empire. Failing both, the faction's
    /// Mood-size image is shown. Each branch makes exactly one of PortraitDisplay and
    /// NotificationImage visible, and the model is loaded whichever branch runs.
    /// </summary>
    private void RefreshPortrait()
    {
        GameObject modelInstance = this.NotificationDiplomaticRelationChange.GuiFaction.LoadModel(false);

        if (this.NotificationDiplomaticRelationChange.TheirAllianceGuiEmpires.Count > 0)
        {
            this.PortraitDisplay.AgeTransform.Visible = false;
            this.NotificationImage.AgeTransform.Visible = true;

            this.NotificationImage.Image = this.NotificationDiplomaticRelationChange.GetImage();
        }
        else if (modelInstance != null)
        {
            bool useOwnerMaterial = true;
            this.PortraitDisplay.AgeTransform.Visible = true;
            this.NotificationImage.AgeTransform.Visible = false;
            this.PortraitDisplay.Bind(modelInstance, null, useOwnerMaterial, true, null, Gui.PlayerEmpire, NotificationDiplomaticRelationChange.OtherEmpire);
        }
        else
        {
            this.PortraitDisplay.AgeTransform.Visible = false;
            this.NotificationImage.AgeTransform.Visible = true;

            this.NotificationImage.Image = this.NotificationDiplomaticRelationChange.GuiFaction.GetImage(Gui.ImageSize.Mood);
        }
    }

    /// <summary>
    /// Opens NegotiationModalWindow between the player and the empire that started the change, with
    /// the RenounceAllianceTermName term preselected as provider-only. Nothing happens when the
    /// player is the initiator.
    /// </summary>
    private void OnNegotiationScreenCb(GameObject obj = null)
    {
        GuiEmpire initiatorEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.NotificationDiplomaticRelationChange.InitiatorEmpire);

        if (initiatorEmpire.Index != Gui.PlayerEmpire.Index)
        {
            NegotiationModalWindow window = Gui.GuiService.GetWindow<NegotiationModalWindow>(true);
            window.Bind(Gui.PlayerGuiEmpire, initiatorEmpire);
            window.AutoSelectTerm(DiplomaticRelationChangeNotificationWindow.RenounceAllianceTermName, DiplomaticTerm.ApplicationMethod.ProviderOnly);
            Gui.GuiService.ShowWindow(window, false);
            return;
        }
    }
    #endregion
}
