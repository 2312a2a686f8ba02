/*
 * Abstract base for notifications tied to a game node, optionally naming the empire that caused
 * them. Bind stores the node and turns the instigator into a display string straight away. Both
 * the node GUID and that string are serialized, and the node object is resolved lazily after
 * loading. Title and description pass the highlighted node name and the instigator string as
 * arguments 0 and 1, and ShowLocation moves the galaxy overview to the node.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public abstract class NotificationOnGameNode : GuiNotification
{
    private GameNode privateGameNode;
    private GameEntityGUID gameNodeGuid;

    protected NotificationOnGameNode()
    {
    }

    public override bool HasLocation
    {
        get
        {
            // Always true, even when the node cannot be resolved; ShowLocation checks for a null
            // node itself.
            return true;
        }
    }

    public GameNode GameNode
    {
        get
        {
            if (privateGameNode == null)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                IGameEntity test;
                // A failed lookup is logged, leaves the cache null and is retried on the next
                // read.
                if (!service.TryGetValue(gameNodeGuid, out test))
                {
                    Diagnostics.LogError("Could not retrieve entity '{0}'", new object[]
                    {
                        gameNodeGuid
                    });
                }
                privateGameNode = (test as GameNode);
            }
            return privateGameNode;
        }
        private set
        {
            gameNodeGuid = ((value != null) ? value.GUID : GameEntityGUID.Zero);
            privateGameNode = value;
        }
    }

    public string InstigatorToString { get; private set; }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventOnGameNode eventOnGameNode = gameEvent as EventOnGameNode;
        if (eventOnGameNode == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        GameNode = eventOnGameNode.GameNode;
        Empire empire = eventOnGameNode.Instigator as Empire;
        if (empire != null)
        {
            GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
            if (guiEmpire != null)
            {
                // The leader name is formatted for the receiving empire, with %EmpireYouTitle as
                // the last argument. If no GUI empire is found, InstigatorToString keeps its
                // previous value.
                InstigatorToString = guiEmpire.GetLeaderName(eventOnGameNode.Empire as Empire, false, true, true, false, "%EmpireYouTitle");
            }
        }
        else
        {
            // A missing or non-Empire instigator gives an empty string, so argument 1 of the title
            // and description is blank.
            InstigatorToString = string.Empty;
        }
        return true;
    }

    public override string GetTitle()
    {
        return Gui.Localize(base.GetTitle(), new object[]
        {
            Gui.HighlightText(GameNode.LocalizedName),
            InstigatorToString
        });
    }

    public override string GetDescription()
    {
        return Gui.Localize(base.GetDescription(), new object[]
        {
            Gui.HighlightText(GameNode.LocalizedName),
            InstigatorToString
        });
    }

    public override void ShowLocation()
    {
        GameNode gameNode = GameNode;
        if (gameNode != null)
        {
            Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(gameNode.GalaxyPosition);
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        gameNodeGuid = serializer.SerializeElement<GameEntityGUID>("GameNodeGUID", gameNodeGuid);
        // The instigator is saved already formatted, under the key OtherEmpire, so a reload does
        // not derive it again.
        InstigatorToString = serializer.SerializeElement<string>("OtherEmpire", InstigatorToString);
    }
}
