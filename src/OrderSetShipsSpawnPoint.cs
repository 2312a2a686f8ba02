/*
 * Records, for an empire, a star system GUID and the spawn point GUID chosen for ships there. Pack
 * appends the two GUIDs as ulongs after the base fields, system first, and Unpack must read them
 * in exactly that sequence.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor;

public class OrderSetShipsSpawnPoint : Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderSetShipsSpawnPoint");

    [Flow(Control.ClientRequested)]
    public GameEntityGUID SystemGUID { get; private set; }

    [Flow(Control.ClientRequested)]
    public GameEntityGUID SpawnPointGUID { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderSetShipsSpawnPoint.AuthenticationPath;
        }
    }

    public OrderSetShipsSpawnPoint(int empireIndex, GameEntityGUID systemGUID, GameEntityGUID spawnPointGUID) : base(empireIndex)
    {
        this.SystemGUID = systemGUID;
        this.SpawnPointGUID = spawnPointGUID;
    }

    /// <summary>
    /// Accepts plain ulong values, casts them to GameEntityGUID and forwards to the public
    /// constructor, which does all field assignment.
    /// </summary>
    private OrderSetShipsSpawnPoint(int empireIndex, ulong systemGUID, ulong spawnPointGUID) : this(empireIndex, (GameEntityGUID)systemGUID, (GameEntityGUID)spawnPointGUID)
    {
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.SystemGUID);
        writer.Write((ulong)this.SpawnPointGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.SystemGUID = reader.ReadUInt64();
        this.SpawnPointGUID = reader.ReadUInt64();
    }

    /// <summary>
    /// The output lists both GUIDs after the base text, which helps tell this order apart from the
    /// population variant when logging.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}; SystemGUID:{1}, SpawnPointGUID:{2}", base.ToString(), this.SystemGUID, this.SpawnPointGUID);
    }
}
