/*
 * Node event telling a root owner that another empire created an outpost on its node.
 */
using Cyrotor.Unity.Game;

public class EventNewForeignOutpostOnRootedNode : EventOnGameNode
{
    /// <summary>
    /// The outpost creator is passed as instigator.
    /// </summary>
    public EventNewForeignOutpostOnRootedNode(Cyrotor.Unity.Game.Empire rootOwner, Cyrotor.Unity.Game.Empire outpostCreator, GameNode gameNode) : base(rootOwner, outpostCreator, gameNode)
    {
    }
}
