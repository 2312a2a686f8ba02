/*
 * Signals, in the information window, that a fleet action is ready. Bind records the action name
 * from the event, and that name is also serialized as an element. It selects the GUI element used
 * for title, description, image and icon, whose name is this type's name followed by the action
 * name. The location view jumps to the fleet in the galaxy overview and is only offered while a
 * fleet is set.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationFleetActionReady : NotificationOnFleet
{
    #region Constructors

    public NotificationFleetActionReady()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }
    #endregion

    #region GuiNotification implementation

    public override bool HasLocation
    {
        get
        {
            return this.Fleet != null;
        }
    }

    public StaticString ActionName { get; private set; }

    public ExtendedGuiElement SpecificGuiElement
    {
        get
        {
            // Looked up again on every access rather than cached. For type name T and action A,
            // the element name is TA.
            return Gui.GetExtendedGuiElement(this.GetType().ToString() + this.ActionName);
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventFleetActionReady fleetActionReadyEvent = gameEvent as EventFleetActionReady;
        if (fleetActionReadyEvent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }
        else
        {
            this.ActionName = fleetActionReadyEvent.ActionName;

            return true;
        }
    }
    
    public override string GetTitle()
    {
        return Gui.Localize(this.SpecificGuiElement.Title);
    }
    
    public override string GetDescription()
    {
        // A missing fleet yields an empty highlighted name instead of a failure.
        return Gui.Localize(this.SpecificGuiElement.Description, Gui.HighlightText(this.Fleet != null ? this.Fleet.LocalizedName : string.Empty));
    }

    public override Texture2D GetImage()
    {
        return Gui.GetTexture(this.SpecificGuiElement, Gui.ImageSize.Large);
    }

    public override Texture2D GetIcon(StaticString imageSize)
    {
        return Gui.GetTexture(this.SpecificGuiElement, imageSize);
    }

    public override void ShowLocation()
    {
        // Precondition: Fleet is non-null, which HasLocation reports to callers.
        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.Fleet.GalaxyPosition);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Restoring ActionName on load is what lets SpecificGuiElement find the same element
        // again.
        this.ActionName = serializer.SerializeElement<StaticString>("ActionName", this.ActionName);
    }
    #endregion
}
