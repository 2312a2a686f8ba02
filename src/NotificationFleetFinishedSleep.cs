/*
 * Notifies that a fleet's sleep was interrupted, using a GUI element chosen by the interruption
 * cause. Bind rejects events whose cause is PlanetDestructionAvailable. For other causes it builds
 * the element name from this type's name and the cause, then loads that element. The name is
 * serialized, and the element is reloaded from it when reading. The description switches to a
 * "Dead" key when the fleet is missing or destroyed.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationFleetFinishedSleep : NotificationOnFleet
{
    /// <summary>
    /// Element name derived from the cause, kept so that the "Dead" key and the reloaded element
    /// can be built from it.
    /// </summary>
    private string name;

    #region Constructors

    public NotificationFleetFinishedSleep()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<EventOnFleetNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }
    #endregion

    #region GuiNotification implementation

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        
        EventFleetFinishedSleep finishedSleepEvent = gameEvent as EventFleetFinishedSleep;

        if (finishedSleepEvent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }

        if (finishedSleepEvent.InterruptionCause == SleepFleetAction.InterruptionCause.PlanetDestructionAvailable)
        {
            // Returning false means no notification is bound for this cause.
            return false;
        }

        // For cause C the name is NotificationFleetFinishedSleep_C, that is, this type's name, an
        // underscore, then the cause.
        this.name = string.Format("{0}_{1}", this.GetType().ToString(), finishedSleepEvent.InterruptionCause.ToString());
        this.guiElement = Gui.GetExtendedGuiElement(this.name);
        return true;
    }

    public override string GetDescription()
    {
        string result;
        // A missing or destroyed fleet uses the name plus "Dead" as its key and gets no fleet name
        // argument.
        if (this.Fleet == null || this.Fleet.IsDestroyed)
        {
            string key = this.name + "Dead";
            result = Gui.GetLocalizedDescription(key);
        }
        else
        {
            // The base description serves as the format, with the fleet's name as its argument.
            result = Gui.Localize(base.GetDescription(), this.Fleet.LocalizedName);
        }
        return result;
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.name = serializer.SerializeElement<string>("GuiElementName", this.name);
        // The element is rebuilt from the name only when reading, since guiElement itself is not
        // serialized here.
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
        {
            this.guiElement = Gui.GetExtendedGuiElement(this.name);
        }
    }
    #endregion
}
