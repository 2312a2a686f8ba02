/*
 * Notifies that an empire has been eliminated, using the empire-eliminated window. Bind stores the
 * eliminated empire, but only its index is serialized, and the EliminatedEmpire getter restores
 * the object from the game's empire list on first access. When the eliminated empire is the local
 * player's, the notification always pops up and cannot be dismissed. Otherwise the per-type
 * notification settings decide. The description names leader and faction only if the player knows
 * that empire, and otherwise shows just its color.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class NotificationEmpireEliminated : GuiNotification
{
    protected Empire privateEliminatedEmpire;
    protected int eliminatedEmpireIndex;

    #region Constructors

    public NotificationEmpireEliminated()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<EmpireEliminatedNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    #endregion

    public Empire EliminatedEmpire
    {
        get
        {
            // Resolution depends on the game service and its empire list existing at the first
            // read.
            if (this.privateEliminatedEmpire == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                Game game = gameService.Game as Game;
                this.privateEliminatedEmpire = game.Empires[this.eliminatedEmpireIndex] as Empire;
            }
            return this.privateEliminatedEmpire;
        }
        private set
        {
            this.privateEliminatedEmpire = value;
            // A null value leaves the previously stored index unchanged.
            if (value != null)
            {
                this.eliminatedEmpireIndex = value.Index;
            }
        }
    }

    #region GuiNotification implementation

    public override bool AutoPopUp
    {
        get
        {
            // The player's own elimination bypasses the stored auto-popup preference.
            if (this.EliminatedEmpire == Gui.PlayerEmpire)
            {
                return true;
            }
            return Gui.GuiNotificationSettingsService.GetAutoPopupStatus(this.GetType().ToString());
        }
        set
        {
            // The preference is keyed by the runtime type name, so it is shared by every instance
            // of this class.
            Gui.GuiNotificationSettingsService.SetAutoPopupStatus(this.GetType().ToString(), value);
        }
    }

    public override bool IsDismissible
    {
        get
        {
            // Keeps the base rule and adds that the player's own elimination can never be
            // dismissed.
            return base.IsDismissible && Gui.PlayerEmpire != this.EliminatedEmpire;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventEmpireEliminated empireEliminatedEvent = gameEvent as EventEmpireEliminated;
        
        if (empireEliminatedEvent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }
        else
        {
            this.EliminatedEmpire = empireEliminatedEvent.EliminatedEmpire as Empire;

            return true;
        }
    }

    public override string GetDescription()
    {
        GuiEmpire eliminatedGuiEmpire = new GuiEmpire(this.EliminatedEmpire);

        // Chooses between the "Known" and "Unknown" keys. The unknown variant gets the empire
        // color as a hex key instead of a name.
        if (GuiEmpire.IsKnownByLookingPlayer(this.EliminatedEmpire, Gui.PlayerEmpire))
        {
            return Gui.Localize(this.guiElement.Description + "Known", eliminatedGuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true));
        }
        else
        {
            return Gui.Localize(this.guiElement.Description + "Unknown", AgeUtils.ColorToHexaKey(eliminatedGuiEmpire.Color));
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Stored under the element name "WinnerIndex", and reading saved notifications depends on
        // that exact name.
        this.eliminatedEmpireIndex = serializer.SerializeElement<int>("WinnerIndex", this.eliminatedEmpireIndex);
    }
    #endregion
}
