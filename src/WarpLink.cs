/*
 * A Link between two extremities, given either as node positions or as game nodes. It adds only
 * one thing, reporting WarpLink as its galaxy mapping name through MappingName.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class WarpLink : Link, IGalaxyEntityMappingOverride
{
    public static readonly StaticString WarpLinkMappingName = new StaticString("WarpLink");

    public WarpLink(GameEntityGUID guid, NodePosition extremityPosition1, NodePosition extremityPosition2) : base(guid, extremityPosition1, extremityPosition2)
    { }

    public WarpLink(GameEntityGUID guid, GameNode extremityNode1, GameNode extremityNode2) : base(guid, extremityNode1, extremityNode2)
    { }

    protected WarpLink()
    { }

    protected override StaticString MappingName { get { return WarpLinkMappingName; } }
}
