/*
 * Reports a failed colonization at a game node. Bind accepts only EventOutpostLost and records
 * whether the event's own empire is its instigator. Title and description then pick the "Alone"
 * wording or the wording that names the instigator. lostAlone is serialized so the same wording is
 * chosen after loading.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class NotificationColonizationFailed : NotificationOnGameNode
{
    private bool lostAlone;

    public NotificationColonizationFailed()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        var outpostLostEvent = gameEvent as EventOutpostLost;
        {
            if (outpostLostEvent == null)
            {
                Game.LogError("The event must be an 'Oupost Lost/Colonization Failed' event.");
                return false;
            }
        }

        // True only when the instigator is the same object as the empire the event was raised for.
        this.lostAlone = outpostLostEvent.Instigator == outpostLostEvent.Empire;
        return true;
    }

    public override string GetTitle()
    {
        string result;
        if (this.lostAlone)
        {
            // Both "Alone" texts receive only the node name.
            result = Gui.Localize(Gui.GetTitle("NotificationColonizationFailedAlone"), this.GameNode.LocalizedName);
        }
        else
        {
            result = Gui.Localize(Gui.GetTitle("NotificationColonizationFailed"), this.GameNode.LocalizedName);
        }

        return result;
    }

    public override string GetDescription()
    {
        string result;
        if (this.lostAlone)
        {
            result = Gui.Localize(Gui.GetDescription("NotificationColonizationFailedAlone"), this.GameNode.LocalizedName);
        }
        else
        {
            // The non-alone description also receives the instigator text as its second argument.
            result = Gui.Localize(Gui.GetDescription("NotificationColonizationFailed"), this.GameNode.LocalizedName, this.InstigatorToString);
        }

        return result;
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // Only lostAlone is added here; the rest is serialized by the base.
        this.lostAlone = serializer.SerializeAttribute<bool>("LostAlone", this.lostAlone);
    }
}
