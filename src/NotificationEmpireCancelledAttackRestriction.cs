/*
 * Turns an event about a cancelled attack restriction between two empires into a notification in
 * the information window, worded from the side of the event's own empire. Bind records whether
 * that empire is the victim and keeps the opposing empire. Only the opposing empire's index is
 * serialized, and the OtherEmpire getter resolves it from the running game's empire list on first
 * use. GetTitle and GetDescription both append "Victim" or "Attacker" to the base localization key
 * and pass the other empire's colored leader name as the argument.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class NotificationEmpireCancelledAttackRestriction : GuiNotification
{
    /// <summary>
    /// Cached reference, null after deserialization until OtherEmpire resolves it from
    /// otherEmpireIndex.
    /// </summary>
    private Empire otherEmpire;
    /// <summary>
    /// Index into the game's empire list, and the only part of the other empire that is serialized.
    /// </summary>
    private int otherEmpireIndex;

    #region Constructors

    public NotificationEmpireCancelledAttackRestriction()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    #endregion


    #region GuiNotification implementation

    public bool IsVictim { get; private set; }

    public Empire OtherEmpire
    {
        get
        {
            // Lazy resolution returns null without caching while no game or empire list exists, so
            // a later read can try again.
            if (otherEmpire == null)
            {
                IGameService service = Services.GetService<IGameService>();
                if (service == null || service.Game == null)
                {
                    return null;
                }

                Game game = service.Game as Game;
                if (game.Empires == null)
                {
                    return null;
                }

                otherEmpire = game.Empires[otherEmpireIndex];
                otherEmpireIndex = otherEmpire.Index;
            }
            return otherEmpire;
        }

        set
        {
            otherEmpire = value;
            // The setter reads Index, so it needs a non-null value.
            otherEmpireIndex = value.Index;
        }
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventEmpireCancelledAttackRestriction victoryCancelledEvent = gameEvent as EventEmpireCancelledAttackRestriction;
        if (victoryCancelledEvent == null)
        {
            Game.LogError("The event must be an EventEmpireCancelledAttackRestriction.");
            return false;
        }
        // The event names both sides, and comparing them with its own empire picks the point of
        // view. Example: if Empire equals Victim, OtherEmpire becomes Attacker and the keys end in
        // "Victim".
        this.IsVictim = victoryCancelledEvent.Empire == victoryCancelledEvent.Victim;
        if (this.IsVictim)
        {
            this.OtherEmpire = victoryCancelledEvent.Attacker;
        }
        else
        {
            this.OtherEmpire = victoryCancelledEvent.Victim;
        }

        return true;
    }

    public override string GetTitle()
    {
        GuiEmpire otherGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire);
        string otherEmpireName = otherGuiEmpire.GetLeaderName(Gui.PlayerEmpire, useYou: false,
                                                              colorized: true, iconPrefix: true,
                                                              centeredIconPrefix: false, useYouKey: "%EmpireYouTitle");
        // The key is the base title plus a suffix, so a title key T becomes TVictim or TAttacker,
        // with the leader name as the single format argument.
        return Gui.Localize(this.guiElement.Title + (this.IsVictim ? "Victim" : "Attacker"), otherEmpireName);
    }
    
    public override string GetDescription()
    {
        GuiEmpire otherGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire);
        string otherEmpireName = otherGuiEmpire.GetLeaderName(Gui.PlayerEmpire, useYou: false,
                                                              colorized: true, iconPrefix: true,
                                                              centeredIconPrefix: false, useYouKey: "%EmpireYouTitle");
        return Gui.Localize(this.guiElement.Description + (this.IsVictim ? "Victim" : "Attacker"), otherEmpireName);
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // The same call reads or writes depending on the serializer mode, so the attribute names
        // must stay fixed for saved notifications to load.
        this.IsVictim = serializer.SerializeAttribute<bool>("IsVictim", this.IsVictim);
        this.otherEmpireIndex = serializer.SerializeAttribute<int>("OtherEmpire", this.otherEmpireIndex);
    }
    #endregion
}
