/*
 * Abstract base for notifications about a fleet. Bind stores the fleet from an EventOnFleet, and
 * the setter records its GUID, which is the only fleet data serialized. The Fleet getter resolves
 * the GUID lazily and forgets it once the fleet is missing or destroyed. Title and description
 * switch to Dead variants when the fleet is gone; otherwise they insert the fleet's localized
 * name.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public abstract class NotificationOnFleet : GuiNotification, IEventOnFleet
{
    private Fleet privateFleet;
    private GameEntityGUID fleetGuid;

    protected NotificationOnFleet()
    {
    }

    public Fleet Fleet
    {
        get
        {
            // A zero GUID short-circuits the lookup, so a fleet already found gone is never
            // searched for again.
            if (privateFleet == null && this.fleetGuid != GameEntityGUID.Zero)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                IGameEntity item;
                if (service.TryGetValue(this.fleetGuid, out item))
                {
                    privateFleet = (item as Fleet);
                }
                // Zeroing the GUID stops repeated lookups for a fleet that is gone. A destroyed
                // fleet object is still cached and returned, which is why the text methods check
                // IsDestroyed themselves.
                if (privateFleet == null || privateFleet.IsDestroyed)
                {
                    this.fleetGuid = GameEntityGUID.Zero;
                }
            }
            return privateFleet;
        }
        private set
        {
            this.fleetGuid = ((value != null) ? value.GUID : GameEntityGUID.Zero);
            this.privateFleet = value;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventOnFleet eventOnFleet = gameEvent as EventOnFleet;
        if (eventOnFleet == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        this.Fleet = eventOnFleet.Fleet;
        return true;
    }

    public override string GetTitle()
    {
        string localizedTitle;
        if (Fleet == null || Fleet.IsDestroyed)
        {
            // The Dead title key is built from the GUI element name, e.g. element name N gives
            // NDead.
            string test = this.guiElement.Name + "Dead";
            localizedTitle = Gui.GetLocalizedTitle(test, false);
        }
        else
        {
            localizedTitle = Gui.Localize(base.GetTitle(), new object[]
            {
                Fleet.LocalizedName
            });
        }
        return localizedTitle;
    }

    public override string GetDescription()
    {
        string localizedDescription;
        if (Fleet == null || Fleet.IsDestroyed)
        {
            // The Dead description key is built from the runtime type name, e.g. type name T gives
            // TDead.
            string test = base.GetType().ToString() + "Dead";
            localizedDescription = Gui.GetLocalizedDescription(test);
        }
        else
        {
            localizedDescription = Gui.Localize(base.GetDescription(), new object[]
            {
                Fleet.LocalizedName
            });
        }
        return localizedDescription;
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.fleetGuid = serializer.SerializeElement<GameEntityGUID>("FleetGUID", this.fleetGuid);
    }
}
