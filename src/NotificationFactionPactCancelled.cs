/*
 * Tells the player, in the information window, that an empire cancelled a faction pact. Bind
 * stores the cancelling empire, but only its index in the game's empire list is serialized. The
 * EmpireWhoCancelled getter resolves that index through Gui.Game on first use. The description
 * inserts that empire's colored leader name when a GUI wrapper exists for it.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using System;

public class NotificationFactionPactCancelled : GuiNotification
{
    protected Empire privateEmpireWhoCancelled;
    /// <summary>
    /// Serialized index used to rebuild privateEmpireWhoCancelled after loading.
    /// </summary>
    protected int empireWhoCancelledIndex;

    #region Constructors

    public NotificationFactionPactCancelled()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }
    #endregion

    public Empire EmpireWhoCancelled
    {
        get
        {
            // The first read after loading looks up the index and caches the result, and later
            // reads return the cached reference.
            return this.privateEmpireWhoCancelled ?? (this.privateEmpireWhoCancelled = Gui.Game.Empires[this.empireWhoCancelledIndex] as Empire);
        }
        private set
        {
            this.privateEmpireWhoCancelled = value;
            // A null value leaves the stored index as it was.
            if (value != null)
            {
                this.empireWhoCancelledIndex = value.Index;
            }
        }
    }

    #region GuiNotification implementation

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventFactionPactCancelled pactCancelledEvent = gameEvent as EventFactionPactCancelled;

        if (pactCancelledEvent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }
        else
        {
            this.EmpireWhoCancelled = pactCancelledEvent.EmpireWhoCancelled;

            return true;
        }
    }

    public override string GetDescription()
    {
        GuiEmpire empireWhoCancelled = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireWhoCancelled);
        // When the wrapper provider returns null, the description is localized without a name
        // argument.
        if (empireWhoCancelled != null)
        {
            return Gui.Localize(this.GuiElement.Description, empireWhoCancelled.GetLeaderName(Gui.PlayerEmpire, useYou: false,
                                                                                               colorized: true, iconPrefix: true,
                                                                                               centeredIconPrefix: false, useYouKey: "%EmpireYouTitle"));
        }
        else
        {
            return Gui.Localize(this.GuiElement.Description);
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // The element name must match between saving and loading, or the index falls back to its
        // existing value.
        this.empireWhoCancelledIndex = serializer.SerializeElement<int>("EmpireWhoCancelledIndex", this.empireWhoCancelledIndex);
    }
    #endregion
}
