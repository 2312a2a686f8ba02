/*
 * Abstract base for notifications about a ship locked in a garrison, holding the ship and the game
 * node where it sits. Bind takes the ship from an EventOnShip and the node from the ship's
 * garrison. Each reference is kept as a cached object plus a GUID. The setters update both,
 * serialization writes only the GUIDs, and the getters resolve a missing object from the entity
 * repository on first access. Title and description highlight the ship's GUI title and the node
 * name, and ShowLocation moves the galaxy view to the node.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public abstract class NotificationShipLocked : GuiNotification
{
    /// <summary>
    /// The GUIDs are the persisted form; the cached objects below are rebuilt from them after
    /// loading.
    /// </summary>
    private GameEntityGUID gameNodeGUID;
    private GameEntityGUID shipGUID;
    private GameNode privateGameNode;
    private Ship privateShip;

    /// <summary>
    /// True only when the node resolves, which can trigger a repository lookup.
    /// </summary>
    public override bool HasLocation => GameNode != null;

    public GameNode GameNode
    {
        get
        {
            // A failed lookup is only logged; a result that is not a GameNode casts to null, and a
            // null cache is looked up again on the next access.
            if (privateGameNode == null)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(service);
                if (!service.TryGetValue(gameNodeGUID, out IGameEntity entity))
                {
                    global::Game.LogError("Could not retrieve entity {0}", gameNodeGUID);
                }
                privateGameNode = entity as GameNode;
            }
            return privateGameNode;
        }
        protected set
        {
            privateGameNode = value;
            // Null resets the GUID to GameEntityGUID.Zero, which keeps the GUID and the cache in
            // step.
            gameNodeGUID = (value != null) ? value.GUID : GameEntityGUID.Zero;
        }
    }

    public Ship Ship
    {
        get
        {
            if (privateShip == null)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(service);
                if (!service.TryGetValue(shipGUID, out IGameEntity entity))
                {
                    global::Game.LogError("Could not retrieve entity {0}", shipGUID);
                }
                privateShip = entity as Ship;
            }
            return privateShip;
        }
        protected set
        {
            privateShip = value;
            shipGUID = (value != null) ? value.GUID : GameEntityGUID.Zero;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventOnShip eventOnShip = gameEvent as EventOnShip;
        if (eventOnShip == null)
        {
            global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", GetType().ToString(), gameEvent.GetType().ToString());
            return false;
        }
        Ship = eventOnShip.Ship;
        // The node is taken from the ship's garrison at bind time, after Ship is set.
        GameNode = eventOnShip.Ship.Garrison.GetGameNode();
        return true;
    }

    public override string GetTitle()
    {
        GuiShip guiShip = new GuiShip(Ship);
        string value = guiShip.Title;
        // The base title serves as the format string, with the highlighted ship title as its
        // argument.
        return global::Gui.Localize(base.GetTitle(), global::Gui.HighlightText(value));
    }

    public override string GetDescription()
    {
        GuiShip guiShip = new GuiShip(Ship);
        string value = guiShip.Title;
        return global::Gui.Localize(base.GetDescription(), global::Gui.HighlightText(value), global::Gui.HighlightText(GameNode.LocalizedName));
    }

    public override void ShowLocation()
    {
        global::Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(GameNode.GalaxyPosition);
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        shipGUID = serializer.SerializeElement<GameEntityGUID>("ShipGUID", shipGUID);
        gameNodeGUID = serializer.SerializeElement<GameEntityGUID>("GameNodeGUID", gameNodeGUID);
    }
}
