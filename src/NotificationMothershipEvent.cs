/*
 * Abstract base for notifications about a mothership event at a game node. Bind copies the node
 * and the mothership from an EventOnMothership, and each private setter records the entity's GUID
 * alongside the object. Only the GUIDs are serialized, so after loading, the GameNode and
 * Mothership getters resolve them lazily through the entity repository and cache the result. The
 * description is localized with the ship's title and the node's name, and ShowLocation centres the
 * galaxy overview on the node.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// SerializeElements reads the mothership GUID only from data of version 1 or later, and the node
/// GUID only from version 2 or later.
/// </summary>
[SerializationVersion(2u)]
public abstract class NotificationMothershipEvent : GuiNotification
{
    private GameEntityGUID gameNodeGUID;
    private GameEntityGUID mothershipGUID;
    private GameNode privateGameNode;
    private Mothership privateMothership;

    protected NotificationMothershipEvent()
    {
    }

    public override bool HasLocation
    {
        get
        {
            // Reading GameNode here can trigger the repository lookup, so a node GUID that no
            // longer resolves makes the notification report no location.
            return GameNode != null;
        }
    }

    public GameNode GameNode
    {
        get
        {
            if (privateGameNode == null)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(service);
                IGameEntity test;
                // On a failed lookup the error is logged but execution continues; test is then
                // null, so the cache stays null and the lookup is retried on the next read.
                if (!service.TryGetValue(gameNodeGUID, out test))
                {
                    Game.LogError("Could not retrieve entity {0}", new object[]
                    {
                        gameNodeGUID
                    });
                }
                privateGameNode = (test as GameNode);
            }
            return privateGameNode;
        }
        private set
        {
            privateGameNode = value;
            // Keeping the GUID in step with the object is what lets the node be found again after
            // the notification is saved and reloaded.
            gameNodeGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
        }
    }

    public Mothership Mothership
    {
        get
        {
            if (privateMothership == null)
            {
                // Same lazy pattern as GameNode: a missing entity is logged, left uncached and
                // looked up again on the next read.
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(service);
                IGameEntity test;
                if (!service.TryGetValue(mothershipGUID, out test))
                {
                    Game.LogError("Could not retrieve entity {0}", new object[]
                    {
                        mothershipGUID
                    });
                }
                privateMothership = (test as Mothership);
            }
            return privateMothership;
        }
        private set
        {
            privateMothership = value;
            mothershipGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventOnMothership eventOnMothership = gameEvent as EventOnMothership;
        if (eventOnMothership == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        GameNode = eventOnMothership.GameNode;
        Mothership = eventOnMothership.Mothership;
        return true;
    }

    public override string GetDescription()
    {
        GuiShip guiShip = new GuiShip(Mothership);
        string key = Gui.Localize(guiShip.Title);
        // Argument 0 is the localized ship title and argument 1 is the node's localized name,
        // filling the placeholders of the base description key.
        return Gui.Localize(base.GetDescription(), new object[]
        {
            key,
            GameNode.LocalizedName
        });
    }

    public override void ShowLocation()
    {
        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(GameNode.GalaxyPosition);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        uint versionNumber = versionProvider.GetVersionNumber();
        // Reading version 1 data, for example, restores the mothership GUID but leaves
        // gameNodeGUID unchanged.
        if (versionNumber >= 1u)
        {
            mothershipGUID = serializer.SerializeElement<GameEntityGUID>("MothershipGUID", mothershipGUID);
        }
        // StarSystemNodeGUID is skipped in every version, so data holding that element is read
        // past without storing it.
        serializer.Skip("StarSystemNodeGUID");
        if (versionNumber >= 2u)
        {
            gameNodeGUID = serializer.SerializeElement<GameEntityGUID>("GameNodeGUID", gameNodeGUID);
        }
    }
}
