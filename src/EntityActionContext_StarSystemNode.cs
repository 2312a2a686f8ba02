/*
 * Game-node context narrowed to star systems. StarSystemNode casts the wrapped entity and yields
 * null when it is some other kind of node.
 */
#region Using Directives

using System.Xml.Serialization;

using UnityEngine;

#endregion

public class EntityActionContext_StarSystemNode : EntityActionContext_GameNode, ILocalEntityActionContext
{
    #region Constructors

    public EntityActionContext_StarSystemNode()
    {
    }

    public EntityActionContext_StarSystemNode(StarSystemNode node) : base(node)
    {
    }

    #endregion

    #region Properties

    public StarSystemNode StarSystemNode
    {
        get
        {
            return this.IGameEntity as StarSystemNode;
        }
    }

    #endregion
}
