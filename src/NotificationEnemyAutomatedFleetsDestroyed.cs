/*
 * Reports, in the information window, that enemy automated fleets were destroyed on a game node
 * and how much money was received. Bind copies the fleet count and money from the event. Both
 * values are serialized as attributes, so the text can be rebuilt after loading. Title and
 * description pass the same four arguments to their localization keys: node name, instigator text,
 * fleet count and money.
 */
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationEnemyAutomatedFleetsDestroyed : NotificationOnGameNode
{
    #region Constructors

    public NotificationEnemyAutomatedFleetsDestroyed()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }
    #endregion

    #region GuiNotification implementation

    public int FleetCount { get; private set; }

    public float MoneyReceived { get; private set; }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventEnemyAutomatedFleetsDestroyed enemyAutomatedFleetsDestroyedEvent = gameEvent as EventEnemyAutomatedFleetsDestroyed;
        
        if (enemyAutomatedFleetsDestroyedEvent == null)
        {
            Game.LogError("The event must be an EventEnemyAutomatedFleetsDestroyed.");
            return false;
        }
        else
        {
            // These two values are all this class keeps from the event; the node and instigator
            // come from the base binding.
            this.FleetCount = enemyAutomatedFleetsDestroyedEvent.FleetCount;
            this.MoneyReceived = enemyAutomatedFleetsDestroyedEvent.MoneyReceived;

            return true;
        }
    }

    public override string GetTitle()
    {
        Gui.AssertNotNull(this.GuiElement);

        // The localized strings rely on the argument order: node name, instigator, count, then
        // money. The money is formatted by the ToString extension with 0 as its first argument.
        return Gui.Localize(this.GuiElement.Title, this.GameNode.LocalizedName, this.InstigatorToString, this.FleetCount, this.MoneyReceived.ToString(0, false, false));
    }
    
    public override string GetDescription()
    {
        Gui.AssertNotNull(this.GuiElement);

        return Gui.Localize(this.GuiElement.Description, this.GameNode.LocalizedName, this.InstigatorToString, this.FleetCount, this.MoneyReceived.ToString(0, false, false));
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // The same names are used for reading and writing, and the values are restored through the
        // private setters.
        this.FleetCount = serializer.SerializeAttribute<int>("FleetCount", this.FleetCount);
        this.MoneyReceived = serializer.SerializeAttribute<float>("MoneyReceived", this.MoneyReceived);
    }
    #endregion
}
