/*
 * Requests spawning a curiosity of a named definition under a controller. The request can
 * optionally be limited to a list of empire indices and can carry a preset curiosity GUID. Pack
 * writes the controller GUID, the curiosity GUID and the definition name, then the authorized
 * empires as a count followed by ints. Unpack reads them in the same order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnCuriosity : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderSpawnCuriosity");

    [Flow(Control.ClientRequested)]
    public StaticString CuriosityDefinitionName { get; set; }

    [Flow(Control.ClientRequested)]
    public GameEntityGUID ControllerGUID { get; set; }

    [Flow(Control.ClientRequested)]
    public int[] AuthorizedEmpires { get; set; }

    [Flow(Control.ServerAuthorized)]
    public GameEntityGUID CuriosityGUID { get; set; }


    /// <summary>
    /// Only the controller's GUID is kept, so curiosityController must be non-null. CuriosityGUID
    /// stays at its default when this constructor is used.
    /// </summary>
    public OrderSpawnCuriosity(int empireIndex, ICuriosityController curiosityController, StaticString curiosityDefinitionName, int[] authorizedEmpires = null) : base(empireIndex)
    {
        this.ControllerGUID = curiosityController.GUID;
        this.CuriosityDefinitionName = curiosityDefinitionName;
        this.AuthorizedEmpires = authorizedEmpires;
    }

    /// <summary>
    /// Chains to the first constructor, then sets the curiosity GUID that Pack will send.
    /// </summary>
    public OrderSpawnCuriosity(int empireIndex, ICuriosityController curiosityController, StaticString curiosityDefinitionName, GameEntityGUID curiosityGUID, int[] authorizedEmpires = null) : this(empireIndex, curiosityController, curiosityDefinitionName, authorizedEmpires)
    {
        this.CuriosityGUID = curiosityGUID;
    }

    public override StaticString Path
    {
        get
        {
            return OrderSpawnCuriosity.AuthenticationPath;
        }
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.ControllerGUID);
        writer.Write((ulong)this.CuriosityGUID);
        writer.Write((string)this.CuriosityDefinitionName);
        // A null list and an empty list both pack as a count of zero, so the receiver cannot tell
        // them apart.
        if (AuthorizedEmpires != null)
        {
            writer.Write(AuthorizedEmpires.Length);
            for (int i = 0; i < AuthorizedEmpires.Length; i++)
            {
                writer.Write(AuthorizedEmpires[i]);
            }
        }
        else
        {
            writer.Write(0);
        }
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.ControllerGUID = reader.ReadUInt64();
        this.CuriosityGUID = reader.ReadUInt64();
        this.CuriosityDefinitionName = (StaticString)reader.ReadString();
        int countAuthorizedEmpires = reader.ReadInt32();
        // When the count is zero, no entries are read and AuthorizedEmpires is left as it was.
        if (countAuthorizedEmpires > 0)
        {
            // Each entry is a 4-byte int, so with 10 bytes left a count of 3 fails, because 10/4
            // is 2.
            EnsureAvailable(reader, countAuthorizedEmpires, sizeof(int));
            AuthorizedEmpires = new int[countAuthorizedEmpires];
            for (int i = 0; i < countAuthorizedEmpires; i++)
            {
                AuthorizedEmpires[i] = reader.ReadInt32();
            }
        }
    }

    private static void EnsureAvailable(System.IO.BinaryReader reader, int count, int elementSize)
    {
        if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
        {
            throw new System.IO.EndOfStreamException();
        }
    }
}
