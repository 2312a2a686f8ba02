/*
 * Shows the local player's faction introduction in its dedicated window. Bind only checks the
 * event type and stores nothing. Title, description and image all come from the player's faction
 * rather than from the event.
 */
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class NotificationEmpireIntroduction : GuiNotification
{
    #region Constructors

    public NotificationEmpireIntroduction()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<EmpireIntroductionNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }
    #endregion

    #region GuiNotification implementation

    public override int Priority
    {
        get
        {
            // Fixed priority of -1 for this notification type, in place of the base value.
            return -1;
        }
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventEmpireIntroduction empireIntroductionEvent = gameEvent as EventEmpireIntroduction;

        if (empireIntroductionEvent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }
        else
        {
            return true;
        }
    }

    public override string GetTitle()
    {
        // Builds the key from the affinity mapping name with "Mapping" replaced by "Gameplay". For
        // a mapping named XMapping the key is %XGameplayIntroductionTitle, and the description
        // uses the same pattern.
        string affinityName = string.Format("%{0}IntroductionTitle", Gui.PlayerEmpire.Faction.AffinityMapping.ToString().Replace("Mapping", "Gameplay"));
        return Gui.Localize(affinityName);
    }

    public override string GetDescription()
    {
        string affinityName = string.Format("%{0}IntroductionDescription", Gui.PlayerEmpire.Faction.AffinityMapping.ToString().Replace("Mapping", "Gameplay"));
        return Gui.Localize(affinityName);
    }

    public override Texture2D GetImage()
    {
        // Uses the player faction's image at mood size.
        return Gui.PlayerGuiEmpire.GuiFaction.GetImage(Gui.ImageSize.Mood);
    }

    #endregion
}
