/*
 * Asks to set the stock of one planet, named by GUID, for a given empire. Pack writes the base
 * fields followed by a ulong GUID and a float stock, and Unpack reads them back in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetPlanetDepletion : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderSetPlanetDepletion");

    [Flow(Control.ClientRequested)]
    public GameEntityGUID PlanetGUID { get; private set; }
    [Flow(Control.ClientRequested)]
    public float Stock { get; private set; }
    
	public OrderSetPlanetDepletion(int empireIndex, GameEntityGUID planetGUID, float stock)
        : base(empireIndex)
	{
		this.PlanetGUID = planetGUID;
        this.Stock = stock;
    }

	public override StaticString Path
	{
		get
		{
			return OrderSetPlanetDepletion.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.PlanetGUID);
		writer.Write(this.Stock);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PlanetGUID = reader.ReadUInt64();
		this.Stock = reader.ReadSingle();
	}
}
