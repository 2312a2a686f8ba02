/*
 * A Link subtype that reports its own mapping name and passes exploration-state changes to the
 * base class only for empires with wormhole technology.
 */
using Cyrotor;

public class WormholeLink : Link
{
    public WormholeLink(GameEntityGUID guid, NodePosition extremityPosition1, NodePosition extremityPosition2)
        : base(guid, extremityPosition1, extremityPosition2)
    {
    }

    public WormholeLink(GameEntityGUID guid, GameNode extremityNode1, GameNode extremityNode2)
        : base(guid, extremityNode1, extremityNode2)
    {
    }

    protected WormholeLink()
    {
    }

    protected override StaticString MappingName
    {
        get
        {
            return WormholeLinkMappingName;
        }
    }

    protected override void SetExplorationState(Empire empire, EntityExploration.State state)
    {
        // Without that technology the call returns early, so this link's exploration state for
        // that empire stays as it was.
        if (!empire.HasWormholeTechnology)
            return;

        base.SetExplorationState(empire, state);
    }

    public static readonly StaticString WormholeLinkMappingName = "WormholeLink";
}
