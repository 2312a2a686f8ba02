/*
 * Action context that points at a wrecked mothership by its node and its mothership's GUID. Only
 * the node position and the GUID are persisted, through XML elements or a binary stream. After
 * loading, Load resolves the game node from the stored position, and the WreckedMothership
 * property looks the wreck up on that node by GUID and caches it.
 */
#region Using Directives

using System.IO;
using System.Xml.Serialization;

using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

#endregion

public class EntityActionContext_WreckedMothership : EntityActionContext
{
    #region Fields

    private GameEntityGUID mothershipGUID;
    private NodePosition nodePosition;
    private WreckedMothership privateWreckedMothership;
    private GameNode privateGameNode;

    #endregion

    #region Constructor

    /// <summary>
    /// Assigning through the GameNode property also records the node position, so both persisted
    /// values are filled.
    /// </summary>
    public EntityActionContext_WreckedMothership(WreckedMothership wreckedMothership)
    {
        this.GameNode = wreckedMothership.GameNode;
        this.mothershipGUID = wreckedMothership.Mothership.GUID;
    }

    protected EntityActionContext_WreckedMothership()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.nodePosition = serializer.SerializeElement<NodePosition>("NodePosition", this.nodePosition);
        this.mothershipGUID = serializer.SerializeElement<GameEntityGUID>("MothershipGUID", this.mothershipGUID);
    }

    #endregion

    #region Properties

    public GameNode GameNode
    {
        get
        {
            return this.privateGameNode;
        }

        private set
        {
            this.privateGameNode = value;
            // A null node stores NodePosition.Invalid.
            this.nodePosition = value != null ? value.NodePosition : NodePosition.Invalid;
        }
    }

    public WreckedMothership WreckedMothership
    {
        get
        {
            if (this.privateWreckedMothership == null)
            {
                // The first read queries the node and caches the result for later reads. A null
                // result is not cached, so the lookup repeats on the next read.
                this.privateWreckedMothership = this.GameNode.GetWreckedMothership(this.mothershipGUID);
            }

            return this.privateWreckedMothership;
        }
    }

    public Mothership Mothership
    {
        get
        {
            return this.WreckedMothership.Mothership;
        }
    }

    #endregion

    #region Methods

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);

        // Assigns the field directly, bypassing the setter, so the nodePosition that was just
        // loaded is left untouched.
        this.privateGameNode = positioningService.GetGameNode(this.nodePosition);
        Game.AssertNotNull(this.privateGameNode);

        // Reading the property here performs the GUID lookup and caches the wreck.
        Game.AssertNotNull(this.WreckedMothership);
        Game.AssertNotNull(this.Mothership);

        return true;
    }

    #endregion

    #region |    BinaryReader and BinaryWriter    |

    public override void Serialize(BinaryWriter writer)
    {
        // Writes the GUID first and then the position, the same order Deserialize reads them in.
        writer.Write(this.mothershipGUID);
        NodePosition.Serialize(writer, this.nodePosition);
    }

    public override void Deserialize(BinaryReader reader)
    {
        this.mothershipGUID = (GameEntityGUID)reader.ReadUInt64();
        this.nodePosition = NodePosition.Deserialize(reader);
    }

    #endregion
}
